/*
 * Builds trees that mirror the fields and properties of a modeling component that carry a
 * ModelingAttribute, either from a type alone or from a live instance, and lets values be read,
 * replaced and copied back through them. CreateTree gathers the attributed members with
 * FindMembers, and AddToTree turns each one into a leaf or recurses into a nested component. In
 * instance trees each node keeps its member and the object that owns it, so Value reads and writes
 * that object directly. The static helpers at the top forward to these tree methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Collections;

using ValleVik.Common;

namespace ValleVik.Modeling {
    public static class ComponentInfo {

        public static InfoTree<ModelingAttribute> GetInfoTree(IModelingComponent rp) {
            return GetInfoTree<ModelingAttribute>(rp);
        }

        /// <summary>
        /// Builds an instance tree that keeps only leaves whose attribute is a T.
        /// </summary>
        public static InfoTree<T> GetInfoTree<T>(IModelingComponent rp) where T : ModelingAttribute {
            return InfoTree<T>.CreateTree(rp);
        }

        public static InfoTree<T> GetTree<T>(Type t) where T : ModelingAttribute {
            return InfoTree<T>.CreateTree(t);
        }

        public static void SetValues(IModelingComponent pr, InfoTree<ModelingAttribute> tree) {
            SetValues<ModelingAttribute>(pr, tree);
        }

        public static void SetValues<T>(IModelingComponent pr, InfoTree<T> tree) where T : ModelingAttribute {
            tree.SetValues(pr);
        }

        /// <summary>
        /// Only types in the assembly that defines BaseModel are scanned. The result includes
        /// baseType itself when it is concrete, and it leaves out interfaces and abstract classes
        /// because both report IsAbstract.
        /// </summary>
        public static Type[] GetDerived(Type baseType) {
            Assembly assembly = Assembly.GetAssembly(typeof(BaseModel));
            Type[] types = assembly.GetTypes();
            List<Type> derivedTypes = new List<Type>();
            foreach (Type t in types) {
                if (baseType.IsAssignableFrom(t) && !t.IsAbstract) {
                    derivedTypes.Add(t);
                }
            }
            return derivedTypes.ToArray();
        }

          

        /// <summary>
        /// M filters the tree: a plain member becomes a leaf only if its attribute is an M, while a
        /// nested component is kept when it has kept children or its own type attribute is exactly
        /// M.
        /// </summary>
        public class InfoTree<M> : TreeNodeBase, IComparable<InfoTree<M>>, IEnumerable<InfoTree<M>>, ITypedNode, ITreeNode, IHasAttributes, IDescribed where M : ModelingAttribute{
            /// <summary>
            /// Typed view built over the base class's childs list; enumeration, Count and Clear on
            /// this tree go through it.
            /// </summary>
            protected readonly ListAdapter<InfoTree<M>, ITreeNode> subTrees;
            /// <summary>
            /// Member this node stands for; it is null on a root.
            /// </summary>
            MemberInfo leafInfo;
            /// <summary>
            /// Object whose member this node reads and writes. In trees built from an instance this
            /// is the owning component; in trees built from a Type it is the member's declared
            /// Type.
            /// </summary>
            object parentValue;
            /// <summary>
            /// Member's attribute once Add has run; on a root it is the type-level attribute found
            /// by CreateTree, or null.
            /// </summary>
            ModelingAttribute leafAttribute;

            public override string Name {
				get { if (this.leafAttribute != null) return this.leafAttribute.Name; else return string.Empty; }
            }

            public string Description {
				get { if (this.leafAttribute != null) return this.leafAttribute.Description; else return string.Empty; }
            }

            /// <summary>
            /// Declared type of the member; null on a root, where Info is null.
            /// </summary>
            public Type ValueType {
                get {
                    if (this.Info is FieldInfo)
                        return (this.Info as FieldInfo).FieldType;
                    else
                        if (this.Info is PropertyInfo)
                            return (this.Info as PropertyInfo).PropertyType;
                        else
                            return null;
                }
            }

            /// <summary>
            /// Reads the member from parentValue; a root has no member and yields null.
            /// </summary>
            public override object Value {
                get {                    
                    if (this.leafInfo is FieldInfo)
                        return (this.leafInfo as FieldInfo).GetValue(parentValue);
                    else if (this.leafInfo is PropertyInfo)
                        return (this.leafInfo as PropertyInfo).GetValue(parentValue, null);
                    else
                        return null;
                }
                // A null value is ignored entirely. Otherwise the member is written on parentValue
                // and the old children are dropped. For a component value, children are rebuilt
                // from a fresh instance tree whose nodes are bound to the new value, and change
                // notification runs after that.
                set {
                    if (value != null) {
                        if (this.leafInfo is FieldInfo)
                            (this.leafInfo as FieldInfo).SetValue(parentValue, value);
                        else if (this.leafInfo is PropertyInfo)
                            (this.leafInfo as PropertyInfo).SetValue(parentValue, value, null);

                        this.subTrees.Clear();

                        if (value is IModelingComponent) {
                            InfoTree<M> newValueInfo = CreateTree(value as IModelingComponent);
                            foreach (ITreeNode itn in newValueInfo.childs)
                                this.childs.Add(itn);
                        }

                        OnPropertyChanged();
                        RecursiveValueNotify(new Stack<string>());
                    }
                }
            }

            public MemberInfo Info { get { return this.leafInfo; } }

            public ModelingAttribute AttributeInfo { get { return this.leafAttribute; } }

            public InfoTree() : base() {
                subTrees = new ListAdapter<InfoTree<M>,ITreeNode>(childs);
            }

            /// <summary>
            /// Holds exactly one element, which is null when no attribute was found.
            /// </summary>
            public Attribute[] GetAttributes {
               get { return new Attribute[] { this.leafAttribute }; }
            }

            public InfoTree(MemberInfo f)
                : this() {
                this.leafInfo = f;
            }


            /// <summary>
            /// The arguments are swapped, so members sort in the reverse of ModelingAttribute's own
            /// order, with ties broken by member name. Each member must carry a directly declared
            /// ModelingAttribute, because the first one is indexed without a check.
            /// </summary>
            static int MemberComparison(MemberInfo a, MemberInfo b) {
                ModelingAttribute maa = a.GetCustomAttributes(typeof(ModelingAttribute), false)[0] as ModelingAttribute;
                ModelingAttribute mab = b.GetCustomAttributes(typeof(ModelingAttribute), false)[0] as ModelingAttribute;
                
                int result = mab.CompareTo(maa);
                if (result == 0)
                    result = a.Name.CompareTo(b.Name);

                return result;
            }

            /// <summary>
            /// Takes the public fields and then the public properties of t, drops those without a
            /// ModelingAttribute (inherited ones count), and sorts the rest with MemberComparison.
            /// </summary>
            static IList<MemberInfo> FindMembers(Type t) {
                List<MemberInfo> result = new List<MemberInfo>();
                result.AddRange(t.GetFields());
                result.AddRange(t.GetProperties());

                result.RemoveAll(m => (m.GetCustomAttributes(typeof(ModelingAttribute), true).Length == 0));

                result.Sort(MemberComparison);

                return result;
            }

            /// <summary>
            /// Returns the first ModelingAttribute found on the type or its bases, or null when
            /// there is none.
            /// </summary>
            static ModelingAttribute GetLeafAttribute(Type t) {
                //find ModelingAttribute on this type
                object[] ma = t.GetCustomAttributes(typeof(ModelingAttribute), true);
                if (ma.Length > 0)
                    return ma[0] as ModelingAttribute;
                else
                    return null;
            }

            /// <summary>
            /// Schema tree: declared member types, not values, decide nesting, so each member whose
            /// type implements IModelingComponent is expanded recursively.
            /// </summary>
            public static InfoTree<M> CreateTree(Type t) {
				InfoTree<M> root = new InfoTree<M>();

                //find ModelingAttribute on this type
                root.leafAttribute = GetLeafAttribute(t);
                

                IList<MemberInfo> members = FindMembers(t);
                foreach (MemberInfo mi in members) {
                    Type miTypeInfo = null;

                    if (mi is FieldInfo) {
                        miTypeInfo = (mi as FieldInfo).FieldType;
                    }
                    else if (mi is PropertyInfo)
                        miTypeInfo = (mi as PropertyInfo).PropertyType;

                    AddToTree(miTypeInfo, mi, root);
                }
                return root;
            }

            /// <summary>
            /// Instance tree: each member's current value decides nesting. A component-typed member
            /// that holds null becomes a plain leaf if its attribute is an M, and pr becomes the
            /// parentValue of each direct child.
            /// </summary>
            public static InfoTree<M> CreateTree(IModelingComponent pr) {
				InfoTree<M> cir = new InfoTree<M>();
                
                Type t = pr.GetType();
                //add attribute information
                cir.leafAttribute = GetLeafAttribute(t);
                
                IList<MemberInfo> members = FindMembers(t);
                foreach (MemberInfo mi in members) {
                    object miTypeInfo = null;

                    if (mi is FieldInfo) {
                        miTypeInfo = (mi as FieldInfo).GetValue(pr);
                    }
                    else if (mi is PropertyInfo)
                        miTypeInfo = (mi as PropertyInfo).GetValue(pr, null);

                    AddToTree(miTypeInfo, mi, cir, pr);
                }
                return cir;
            }
            
            private static void AddToTree(Type nodeType, MemberInfo mi, InfoTree<M> it) {
                ModelingAttribute ma = (ModelingAttribute)mi.GetCustomAttributes(typeof(ModelingAttribute), true)[0];
				
				//get nested type
                if (typeof(IModelingComponent).IsAssignableFrom(nodeType)) {
                    InfoTree<M> nestedNode = InfoTree<M>.CreateTree(nodeType);
                    // This binds as a || (b && c): the nested node is kept when it has children or
                    // when its type attribute is exactly M, not a subclass. Add then replaces that
                    // attribute with the member's own.
                    if (nestedNode.subTrees.Count > 0 || nestedNode.AttributeInfo != null && nestedNode.AttributeInfo.GetType() == typeof(M)) {
                        it.Add(nestedNode, mi, ma, nodeType);
                    }
                }
                else if (ma is M)
					it.Add((InfoTree<M>)mi, ma, nodeType);
            }

            /// <summary>
            /// Same rules as the Type overload, but it checks the runtime value and passes the
            /// owning instance as the parent.
            /// </summary>
            private static void AddToTree(object nodeValue, MemberInfo mi, InfoTree<M> it, object parent) {
                ModelingAttribute ma = (ModelingAttribute)mi.GetCustomAttributes(typeof(ModelingAttribute), true)[0];
                //get nested type
                if (nodeValue is IModelingComponent) {
                    InfoTree<M> nestedNode = InfoTree<M>.CreateTree(nodeValue as IModelingComponent);
                    if (nestedNode.subTrees.Count > 0 || nestedNode.AttributeInfo != null && nestedNode.AttributeInfo.GetType() == typeof(M)) {
                        it.Add(nestedNode, mi, ma, parent);
                    }
                }
                else if (ma is M)
                    it.Add((InfoTree<M>)mi, ma, parent);
            }

            /// <summary>
            /// Writes each direct child's Value, read from that child's own parentValue, into the
            /// same member of pr, so pr must be of a type that declares those members. Nested
            /// component values are then walked the same way.
            /// </summary>
            public void SetValues(IModelingComponent pr) {
                foreach (InfoTree<M> node in this) {
                    if (node.Info is FieldInfo)
                        (node.Info as FieldInfo).SetValue(pr, node.Value);
                    else if (node.Info is PropertyInfo)
                        (node.Info as PropertyInfo).SetValue(pr, node.Value, null);

                    if (node.Value is IModelingComponent)
                        node.SetValues(node.Value as IModelingComponent);
                    
                }
            }

            #region IEnumerable<InfoTree<M>> Members

            public IEnumerator<InfoTree<M>> GetEnumerator() {
                return subTrees.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return this.GetEnumerator();
            }

            #endregion

            public void Add(InfoTree<M> pt) {
                subTrees.Add(pt);
            }

            /// <summary>
            /// Overwrites pt's attribute and owner before attaching it, so a nested tree ends up
            /// labelled by the member's attribute rather than its type's.
            /// </summary>
            public void Add(InfoTree<M> pt, ModelingAttribute ma, object parent) {
                pt.leafAttribute = ma;
                pt.parentValue = parent;
                this.Add(pt);
            }

            public void Add(InfoTree<M> pt, MemberInfo fi, ModelingAttribute ma, object parent) {
                pt.leafInfo = fi;
                this.Add(pt, ma, parent);
            }

            /// <summary>
            /// Lets a bare MemberInfo become an unattached leaf; AddToTree relies on this cast
            /// before Add fills in the attribute and parent.
            /// </summary>
            public static implicit operator InfoTree<M>(MemberInfo f) {
                return new InfoTree<M>(f);
            }

            public static implicit operator MemberInfo(InfoTree<M> t) {
                return t.Info;
            }

            #region IComparable<InfoTree<M>> Members

            /// <summary>
            /// Nodes without a member sort before those with one; otherwise they are ordered by
            /// member name.
            /// </summary>
            public int CompareTo(InfoTree<M> t) {
                if (this.Info == null)
                    return -1;
                else if (t.Info == null)
                    return 1;
                else
                    return this.Info.Name.CompareTo(t.Info.Name);
            }

            #endregion

            public override string ToString() {
                // A root has no member, so its Value prints as "null".
                return String.Concat(Name, ", ", Description, ", ", (Value != null ? Value.ToString() : "null"), " ("+Childs.Count + " child nodes)");
            }

            public string PrintTree() {
                return this.ToString("\t");
            }

            /// <summary>
            /// The prefix doubles at each level, so starting from PrintTree's single tab, children
            /// get one tab, grandchildren two and the next level four. Only the first line of each
            /// nested block receives the caller's prefix.
            /// </summary>
            string ToString(string prefix) {
                StringBuilder sb = new StringBuilder();

                string infoString = string.Empty;

                if (this.AttributeInfo != null) {
                    if (this.AttributeInfo.Name != null)
                        infoString = this.AttributeInfo.Name;

					// The description is shown in parentheses only when it is non-empty.
					if (this.AttributeInfo.Description != null && this.AttributeInfo.Description.Length > 0)
						infoString += " (" + this.AttributeInfo.Description + ")";
				}
				
				if (Value != null)
					infoString += " = " + Value.ToString();
				else
					infoString += " = null";

				sb.AppendLine(infoString);
							
				foreach (InfoTree<M> pt in this) {
                    sb.AppendFormat("{0}{1}", prefix, pt.ToString(prefix+prefix));
                }
                return sb.ToString();
            }

            public IList<ITreeNode> Childs { get { return this.childs; } }
        }
	}
}
