/*
 * Base class for tree nodes that keeps children in a BindingList and keeps each child's parent
 * link matching that list. A ListChanged handler sets parents for added items and resyncs after
 * other structural changes. It then passes the change up through Parent, with each level pushing
 * its lowercased name onto a stack, so a handler higher up gets the path of names below it.
 * Dispose detaches the node, disposes its children and empties the list. The file also declares an
 * exception type that takes a message and, optionally, an inner exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace ValleVik.Common
{
    [DebuggerDisplay("{ToString()}")]
    public abstract class TreeNodeBase : INotifyPropertyChanged, INotifyTreeChildChanged, ITreeNode, IDisposable
    {
        INotifyTreeChildChanged parent;
        protected readonly BindingList<ITreeNode> childs = new BindingList<ITreeNode>();
        /// <summary>
        /// This is a snapshot of the children as of the last sync, so that removed children can
        /// still be found and detached.
        /// </summary>
        readonly List<ITreeNode> attachedChilds = new List<ITreeNode>();
        public IList<ITreeNode> Childs
        {
            get { return childs; }
        }


        public abstract string Name { get; }
        public abstract object Value { get; set; }


        protected TreeNodeBase()
        {
            init(null);
        }
        protected TreeNodeBase(params ITreeNode[] childs)
        {
            init(childs);
        }

        protected TreeNodeBase(IEnumerable<ITreeNode> childs)
        {
            init(childs);
        }

        /// <summary>
        /// Parents are set before subscribing, so the initial adds raise no notifications; the
        /// snapshot then records the starting children.
        /// </summary>
        void init(IEnumerable<ITreeNode> childList)
        {

            if (childList != null)
            {
                foreach (ITreeNode node in childList)
                {
                    if (node is TreeNodeBase)
                        ((node as TreeNodeBase).parent) = this;

                    childs.Add(node);
                }
            }

            attachedChilds.AddRange(childs);
            childs.ListChanged += childs_ListChanged;
        }

        void SyncChildParents()
        {
            foreach (ITreeNode old in attachedChilds)
            {
                TreeNodeBase oldNode = old as TreeNodeBase;
                // A parent is cleared only if it still points here, so a child already moved under
                // another node keeps its new parent.
                if (oldNode != null && oldNode.parent == this && !childs.Contains(old))
                    oldNode.parent = null;
            }
            foreach (ITreeNode cur in childs)
            {
                TreeNodeBase curNode = cur as TreeNodeBase;
                if (curNode != null)
                    curNode.parent = this;
            }
            attachedChilds.Clear();
            attachedChilds.AddRange(childs);
        }

        void childs_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // the parent is set on ItemAdded; replacement, removal and reset are synced below.
                TreeNodeBase node = childs[e.NewIndex] as TreeNodeBase;
                if (node != null)
                    node.parent = this;
            }

            // An ItemChanged with a property descriptor is a property change inside a child, not a
            // change of membership, so resync is skipped; an ItemChanged with no descriptor, such
            // as an indexer replacement, still syncs.
            if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor == null)
                SyncChildParents();

            // The walk starts at this node with an empty path.
            RecursiveChildNotify(new Stack<string>(), e);
        }



        public override string ToString()
        {
            return Name + ": " + Value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event ChildValueChangedHandler ReqValueChanged;
        public event ChildListChangedHandler ReqListChanged;


        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged()
        {
            OnPropertyChanged("Value");
        }


        /// <summary>
        /// ToArray lists the items top first, and the Stack constructor pushes them in order, so
        /// reversing keeps the same top. For example, pushing "a" then "b" gives {"b","a"}, which
        /// reverses to {"a","b"} and has top "b". Handlers get a copy, so later pushes don't change
        /// what they received.
        /// </summary>
        private Stack<string> CloneStack(Stack<string> src)
        {
            string[] copyOfArg = src.ToArray();
            Array.Reverse(copyOfArg);
            return new Stack<string>(copyOfArg);
        }

        /// <summary>
        /// For a child added under Mid, which sits under Root, Mid's handler gets an empty stack
        /// and Root's gets one holding "mid".
        /// </summary>
        public void RecursiveChildNotify(Stack<string> nodeNames, ListChangedEventArgs e)
        {
           
            if (ReqListChanged != null)
                ReqListChanged(CloneStack(nodeNames), e);

            if (Parent != null)
            {
                nodeNames.Push(Name.ToLower());
                Parent.RecursiveChildNotify(nodeNames, e);
            }
        }

        /// <summary>
        /// Called on a leaf with an empty stack, the leaf's handler sees nothing, its parent sees
        /// "leaf", and the grandparent sees the parent's name above "leaf", so popping yields the
        /// path from the top downward.
        /// </summary>
        public void RecursiveValueNotify(Stack<string> nodeNames)
        {
      
            if (ReqValueChanged != null)
                ReqValueChanged(CloneStack(nodeNames));

            if (Parent != null)
            {
                nodeNames.Push(Name.ToLower());
                Parent.RecursiveValueNotify(nodeNames);
            }
                
        
        }

        #region INotifyTreeChildChanged Members

        public INotifyTreeChildChanged Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        #endregion


        /// <summary>
        /// Parent is cleared first, so the Reset raised by Clear is reported only to this node's
        /// own handlers and not up the tree.
        /// </summary>
        public virtual void Dispose()
        {
            parent = null;

            for (int i = 0; i < childs.Count ; ++i)
                if (childs[i] is IDisposable)
                    (childs[i] as IDisposable).Dispose();

            childs.Clear();
        }
    }

    public class JALTETORException : Exception
    {
        public JALTETORException(string m): base(m) { }
        public JALTETORException(string m, Exception e) : base(m,e) { }
    }
}
