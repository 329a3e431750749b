/*
 * Wraps another tree node, forwarding its name and value and re-raising change notifications from
 * this node. When the inner node reports property changes itself, its events drive the
 * notifications; otherwise the setter raises them directly, so each change is announced once.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ValleVik.Common {
    public class WrappedNode : TreeNodeBase, IWrappedItem {
        private ITreeNode innerNode;

        /// <summary>
        /// True when the inner node implements INotifyPropertyChanged and this wrapper has
        /// subscribed to it.
        /// </summary>
        private bool innerNotifable = false;
        public override string Name {
            get {
                return innerNode.Name;
            }
        }
        public override object Value {
            get {
                return innerNode.Value;
            }
            set {
                innerNode.Value = value;
                if( !innerNotifable ) {
                    OnPropertyChanged();
                    RecursiveValueNotify( new Stack<string>() );
                }
            }
        }
        public WrappedNode( ITreeNode innerNode ) {
            this.innerNode = innerNode;
            if( innerNode is INotifyPropertyChanged ) {
                innerNotifable = true;
                INotifyPropertyChanged pleaseNotify = innerNode as INotifyPropertyChanged;
                pleaseNotify.PropertyChanged += new PropertyChangedEventHandler( o_PropertyChanged );
            }
        }

        private void o_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            // Any property change of the inner node, not only a change to its value, is re-raised
            // as a value notification.
            OnPropertyChanged();
            RecursiveValueNotify( new Stack<string>() );
        }

        #region IWrappedItem Members

        public object UnderlyingItem {
            get {
                if( innerNode is IWrappedItem ) {
                    return ( innerNode as IWrappedItem ).UnderlyingItem;
                }
                return innerNode;
            }
        }

        #endregion
    }
}
