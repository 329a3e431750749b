/*
 * Accepts tree nodes by type. A node passes when it carries an attribute of a listed attribute
 * type, or when its value, its declared value type or the node itself is assignable to one of the
 * other listed types. A null entry in the list makes nodes with a null value pass.
 */
using System;
using System.Collections.Generic;

namespace ValleVik.Common {
    public class NodePassFilter : IObjectFilter {
        private Type[] classes;
        private Type[] attributes;

        private bool nullResult;

        /// <summary>
        /// Create a filter, that will accept nodes, you supply those types of
        /// If you supply attributes, then it will only have to match the value,
        /// if you don't supply attributes, you need to run this against a node
        /// created be wrapping or scanning your objects.
        /// </summary>
        public NodePassFilter( params Type[] allowedTypes ) {
            init( allowedTypes );
        }
        public NodePassFilter( IEnumerable<Type> allowedTypes ) {
            init( allowedTypes );
        }
        private void init( IEnumerable<Type> allowedTypes ) {
            List<Type> listtypes = new List<Type>( allowedTypes );
            // Removing an item while walking forward requires stepping the index back, so that
            // adjacent nulls are both removed.
            for (int i = 0; i < listtypes.Count; i++) {
                if (listtypes[i] == null) {
                    listtypes.RemoveAt(i);
                    nullResult = true;
                    i--;
                } 
            }
            List<Type> attrs = new List<Type>();
            for (int i = 0; i < listtypes.Count;i++ ) {
                // Attribute types are those deriving from System.Attribute. They are checked only
                // against a node's attributes, never against its value or type.
                if( listtypes[i].IsSubclassOf(typeof(Attribute) )) {
                    attrs.Add(listtypes[i]);
                    listtypes.RemoveAt(i);
                    i--;
                }
            }
            classes = listtypes.ToArray();
            attributes = attrs.ToArray();
        }

        #region IObjectFilter Members

        public bool Filter( object obj ) {
            // Objects that are not nodes, including null, are rejected.
            if (!(obj is ITreeNode ))
                return false;

            ITreeNode n = obj as ITreeNode;

            if( n is IHasAttributes ) {
                Attribute[] attrs = ( n as IHasAttributes ).GetAttributes;
                // Subclasses match too, so a node marked with a subclass of a listed attribute
                // type passes.
                foreach( Type cattr in attributes ) {
                    foreach (Attribute item in attrs) {
                        if(cattr.IsAssignableFrom(item.GetType())) {
                            return true;
                        }
                    }
                }
            }
            object subvalue = n.Value;
            Type vType = null;
            // A null value passes only through a null entry. Otherwise it still falls through to
            // the declared-type and node-type checks.
            if (subvalue == null ) {
                if(nullResult )
                    return true;
            } else {
                vType = subvalue.GetType();
                foreach (Type t in classes) {
                    if( t.IsAssignableFrom( vType ) ) {
                        return true;
                    }
                }
            }

            // Lets a node pass on the type it declares for its value, even when the current value
            // is null or of another type.
            if(n is ITypedNode ) {
                vType = (n as ITypedNode).ValueType;
                if( vType != null ) {
                    foreach( Type cl in classes ) {
                        if( cl.IsAssignableFrom( vType )) {
                            return true;
                        }
                    }
                }
            }
            // Last, the node's own class is tested, so listing a node class accepts every node of
            // that class.
            vType = n.GetType();
            foreach( Type t in classes ) {
                if( t.IsAssignableFrom( vType ) ) {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IObjectFilter Members


        public T[] Filter<T>( IEnumerable<T> objects ) {
            List<T> list = new List<T>();
            foreach (T obj in objects) {
                if (Filter(obj))
                    list.Add(obj);
            }
            return list.ToArray();
        }

        #endregion
    }
}
