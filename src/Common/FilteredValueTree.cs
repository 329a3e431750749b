/*
 * Mirrors a source tree, keeping only the nodes that pass a filter or have a passing descendant,
 * and updates the mirror from the source root's change events. Only the root subscribes;
 * descendants built during construction or updates do not. Each event carries a stack of node
 * names leading to the changed node. chain_iterate walks that path, creating missing mirror nodes
 * on the way, runs an operation at the end, and prunes nodes that report nothing passing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace ValleVik.Common {
    internal class FilteredValueTree : TreeNodeBase, IWrappedItem {
        private ITreeNode internalNode;
        private IObjectFilter filter;

        /// <summary>
        /// Holds the filter result for this node alone. A node may stay in the tree while this is
        /// false if it has children.
        /// </summary>
        private bool passesFilter;

        public override string Name {
            get {
                return internalNode != null ? internalNode.Name : "Disposed";
            }
        }

        public override object Value {
            get {
                return internalNode != null ? internalNode.Value : null;
            }
            set {
                if( internalNode != null )
                    internalNode.Value = value;
            }
        }
        #region IWrappedItem Members

        /// <summary>
        /// Filters see the wrapped node's own UnderlyingItem when it has one, otherwise the wrapped
        /// node itself.
        /// </summary>
        public object UnderlyingItem {
            get {
                if( internalNode is IWrappedItem ) {
                    return ( internalNode as IWrappedItem ).UnderlyingItem;
                }
                return internalNode;
            }
        }
        #endregion
        private FilteredValueTree() {
            
        }
        public FilteredValueTree( ITreeNode srcNode, IObjectFilter filter ) {
            if (srcNode == null) {
                Logger.Log.Error("Cannot create filtered node from NULL src");
            }

            // Only the root subscribes to source events. The result of construct (whether anything
            // passes) is ignored, so the root always exists.
            INotifyTreeChildChanged changed = srcNode as INotifyTreeChildChanged;
            if( changed != null ) {
                changed.ReqListChanged += new ChildListChangedHandler( src_ReqListChanged );
                changed.ReqValueChanged += new ChildValueChangedHandler( src_ReqValueChanged );
            }
            construct( srcNode, filter );
        }
        public override void Dispose() {
            // Unsubscribes before internalNode is set to null, because the source is reached
            // through it. Afterwards Name reports "Disposed" and Value is null.
            INotifyTreeChildChanged changed = internalNode as INotifyTreeChildChanged;
            if( changed != null ) {
                changed.ReqListChanged -= new ChildListChangedHandler( src_ReqListChanged );
                changed.ReqValueChanged -= new ChildValueChangedHandler( src_ReqValueChanged );
            }
            childs.Clear();
            internalNode = null;
            base.Dispose();
        }

        private bool construct( ITreeNode n, IObjectFilter filter ) {
            this.internalNode = n;
            this.filter = filter;
            return initial_update();
        }

        void src_ReqValueChanged( Stack<string> nodeNames ) {
            chain_iterate( nodeNames, valueTest );
        }

        void src_ReqListChanged( Stack<string> nodeNames, ListChangedEventArgs e ) {
            // Item changes and moves do not change which children exist, so the mirror needs no
            // restructuring.
            if( e.ListChangedType == ListChangedType.ItemChanged ) {
                return;
            }
            if( e.ListChangedType == ListChangedType.ItemMoved ) {
                return;
            }
            listTester helper = new listTester( e );
            chain_iterate( nodeNames, helper.childTest );
        }

        /// <summary>
        /// Returns true when this node or any descendant passes. Children that return false are
        /// discarded, so a failing node whose only child passes is kept with that one child.
        /// </summary>
        private bool initial_update() {
            object o = UnderlyingItem;
            passesFilter = filter.Filter( o );
            bool atLeastOne = passesFilter;
            foreach( ITreeNode child in internalNode.Childs ) {
                if( child != null ) {
                    FilteredValueTree fnode = new FilteredValueTree();
                    bool lowerPassAccepted = fnode.construct( child, filter );
                    if( lowerPassAccepted ) {
                        atLeastOne = true;
                        childs.Add( fnode );
                    }
                }
            }
            return atLeastOne;
        }

        /// <summary>
        /// This operation runs on the node at the end of an event path. Its result tells the parent
        /// whether to keep that node.
        /// </summary>
        private delegate bool lOperation( FilteredValueTree lastNode );

        private bool valueTest( FilteredValueTree lastNode ) {
            object o = lastNode.UnderlyingItem;
            lastNode.passesFilter = filter.Filter( o );
            // A node with mirrored children is kept even if its own value now fails.
            if (lastNode.childs.Count > 0) {
                return true;
            } 
            return lastNode.passesFilter;
        }

        /// <summary>
        /// Pops one name per level, so the stack is used up as the walk descends. Names are
        /// compared as they are against lower-cased node names, so they only match if already
        /// lower-case.
        /// </summary>
        private bool chain_iterate( Stack<string> items, lOperation lastOp ) {
            if( items.Count == 0 ) {
                return lastOp.Invoke( this );
            }
            string caller = items.Pop();
            FilteredValueTree myChild = null;

            for( int i = 0; i < childs.Count; i++ ) {
                if( childs[i].Name.ToLower().Equals( caller ) && ( childs[i] is FilteredValueTree ) ) {
                    myChild = childs[i] as FilteredValueTree;
                }
            }
            // A source child with no mirror yet, for example because its whole subtree failed
            // earlier, gets a fresh mirror. That mirror is added only if the rest of the walk
            // reports something passing.
            if( myChild == null ) {
                foreach( ITreeNode child in internalNode.Childs ) {
                    if( child.Name.ToLower().Equals( caller ) ) {
                        myChild = new FilteredValueTree();
                        myChild.internalNode = child;
                        myChild.filter = filter;
                        bool childReplyChild = myChild.chain_iterate( items, lastOp );
                        if( childReplyChild ) {
                            childs.Add( myChild );
                        }
                        // Returns here so the fresh mirror is not walked a second time below.
                        if( childs.Count == 0 && ( !passesFilter ) ) {
                            return false;
                        }
                        return true;
                    }
                }
            }
            if( myChild == null ) {
                Logger.Log.Error( "Cannot find chain node: " + caller );
            }

            bool childReply = myChild.chain_iterate( items, lastOp );
            if( childReply ) {
                return true;
            }
            // Prunes the child when nothing in it passes any more, then reports this node's own
            // state by the same rule.
            childs.Remove( myChild );
            if( childs.Count == 0 && ( !passesFilter ) ) {
                return false;
            }
            return true;
        }


        public override string ToString() {
            return Name + ": " + Value;
        }


        private class listTester {
            ListChangedEventArgs e;

            public listTester( ListChangedEventArgs e ) {
                this.e = e;
            }

            /// <summary>
            /// For an add, NewIndex indexes the source children of the node at the end of the path.
            /// </summary>
            public bool childTest( FilteredValueTree lastNode ) {
                if( e.ListChangedType == ListChangedType.ItemAdded ) {
                    ITreeNode addendum = lastNode.internalNode.Childs[e.NewIndex];
                    // Built without hooking events, which live on the root only; kept when it or a
                    // descendant passes.
                    FilteredValueTree myAddendum = new FilteredValueTree();
                    if( myAddendum.construct( addendum, lastNode.filter ) ) {
                        lastNode.childs.Add( myAddendum );
                    }
                    if( lastNode.childs.Count == 0 && ( !lastNode.passesFilter ) ) {
                        return false;
                    }
                    return true;
                }
                if( e.ListChangedType == ListChangedType.ItemDeleted ) {
                    BindingList<ITreeNode> myChilds = lastNode.childs;
                    IList<ITreeNode> nodes = lastNode.internalNode.Childs;
                    // Removes the first mirrored child whose name no longer appears among the
                    // source children. Only one child is removed per event.
                    for( int i = 0; i < myChilds.Count; i++ ) {
                        string itemName = myChilds[i].Name.ToLower();
                        bool found = false;
                        for( int j = 0; j < nodes.Count; j++ ) {
                            if( itemName.Equals( nodes[j].Name.ToLower() ) ) {
                                found = true;
                            }
                        }
                        if( !found ) {
                            myChilds.RemoveAt( i );
                            if( lastNode.childs.Count == 0 && ( !lastNode.passesFilter ) ) {
                                return false;
                            }
                            return true;
                        }
                    }
                    if( lastNode.childs.Count == 0 && ( !lastNode.passesFilter ) ) {
                        return false;
                    }
                    return true;


                }
                // A reset clears all mirrored children without rebuilding them, so the node is
                // kept only if it passes on its own.
                if( e.ListChangedType == ListChangedType.Reset ) {
                    lastNode.childs.Clear();
                    return lastNode.passesFilter;
                }
                // Any other change type reports false, so the node at the end of the path is
                // removed by its parent.
                return false;

            }

        }
    }
}
