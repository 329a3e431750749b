/*
 * Provides entry points for querying trees: building a filtered mirror tree, collecting the nodes
 * that pass a filter into a flat list, flattening a whole tree, and joining nodes under a new
 * root. Type lists become a NodePassFilter. The flat lists hold unwrapped items in depth-first
 * preorder.
 */
using System;
using System.Collections.Generic;


namespace ValleVik.Common {
    public static class TreeCalculator {
        public static ITreeNode SubTree( ITreeNode strTree, IEnumerable<Type> includedTypes ) {
            return SubTree(strTree, new NodePassFilter(includedTypes) );
        }
        public static ITreeNode SubTree( ITreeNode strTree, params Type[] includedTypes ) {
                return SubTree(strTree, new NodePassFilter(includedTypes));
        }
        /// <summary>
        /// Returns the mirror root even when no node passes; in that case the root has no children.
        /// </summary>
        public static ITreeNode SubTree( ITreeNode strTree, IObjectFilter filter ) {
            return new FilteredValueTree( strTree, filter );
        }
        public static ITreeNode[] SubItemList( ITreeNode strTree, params Type[] includedTypes ) {
            NodePassFilter filter = new NodePassFilter(includedTypes);
            return SubItemList( strTree, filter );
        }

        public static ITreeNode[] SubItemList( ITreeNode strTree, IEnumerable<Type> includedTypes ) {
            NodePassFilter filter = new NodePassFilter(includedTypes);
            return SubItemList(strTree, filter);
        }

        public static ITreeNode[] SubItemList( ITreeNode strTree, IObjectFilter filter ) {
            List<ITreeNode> res = new List<ITreeNode>();
            recursiveItemFind( filter, res, strTree );
            return res.ToArray();
        }

        /// <summary>
        /// Walk the entire tree adding all nodes to a list and return that list.
        /// You may want to filter beforehand with an ObjectFilter.
        /// </summary>
        public static ITreeNode[] MakeList( ITreeNode node ) {
            List<ITreeNode> newlist = new List<ITreeNode>();
            recursiveAdd( newlist, node );
            return newlist.ToArray();
        }
        /// <summary>
        /// Adds the parent before its children. An underlying item that is not an ITreeNode is
        /// added as null.
        /// </summary>
        private static void recursiveAdd( List<ITreeNode> result, ITreeNode n ) {
            object unwrapped = n;
            if( n is IWrappedItem ) {
                unwrapped = ( n as IWrappedItem ).UnderlyingItem;
            }
            result.Add( unwrapped as ITreeNode);
            // Recurses through the children of the node as given, not of the unwrapped item, so a
            // filtered mirror is walked through its kept children only.
            foreach( ITreeNode child in n.Childs ) {
                recursiveAdd( result, child );
            }

        }
        private static void recursiveItemFind( IObjectFilter filter, List<ITreeNode> result, ITreeNode n ) {
            // Null nodes are skipped, whether at the top or among the children.
            if (n == null) {
                return;
            }
            object unwrapped = n;
            if( n is IWrappedItem ) {
                unwrapped = ( n as IWrappedItem ).UnderlyingItem;
            }
            // The filter sees the unwrapped item, so it checks the inner node rather than its
            // wrapper.
            if( filter.Filter(unwrapped)) {
                result.Add( unwrapped as ITreeNode );
            }
            foreach( ITreeNode item in n.Childs ) {
                recursiveItemFind( filter, result, item );
            }
        }

        /// <summary>
        /// The new root is named and valued "Root", with the given nodes as its children.
        /// </summary>
        public static ITreeNode ConcatenateNodes( params ITreeNode[] subnodes ) {
            return new BasicTreeNode( "Root", "Root", subnodes );
        }

        public static ITreeNode ConcatenateNodes( IEnumerable<ITreeNode> subnodes ) {
            return new BasicTreeNode( "Root", "Root", subnodes );
        }


    }
}
