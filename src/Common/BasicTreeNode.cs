/*
 * Holds a fixed name and a settable value as a tree node, relying on the base class for children
 * and change notification.
 */
using System.Collections.Generic;

namespace ValleVik.Common {
    /// <summary>
    /// Simple node with a name and a value
    /// </summary>
    public class BasicTreeNode : TreeNodeBase {
        #region Properties
        private string name = "";

        public override string Name {
            get { return name; }
        }
        private object value;
        public override object Value {
            get {
                return value;
            }
            set {
                // Values are typed as object, so != compares references. Replacing a boxed 5 with
                // another boxed 5 still counts as a change and raises notifications.
                if( value != this.value ) {
                    this.value = value;
                    // Raises this node's own property change, then starts the value-change walk
                    // with an empty name stack.
                    OnPropertyChanged();
                    RecursiveValueNotify( new Stack<string>() );
                }
            }
        }
        #endregion
        #region Constructors
        public BasicTreeNode() {}
        public BasicTreeNode( string name ) {
            this.name = name;
        }
        public BasicTreeNode( string name, object value ) {
            this.name = name;
            this.value = value;
        }
        public BasicTreeNode( string name, object value, params ITreeNode[] childs ) : base( childs ) {
            this.name = name;
            this.value = value;
        }
        public BasicTreeNode( string name, object value, IEnumerable<ITreeNode> childs ) : base( childs ) {
            this.name = name;
            this.value = value;
        }
        #endregion
    }
}
