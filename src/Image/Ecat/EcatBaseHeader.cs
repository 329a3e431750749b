/*
 * Abstract ECAT header block that presents itself as a tree node: its children are built by
 * reflection from the concrete subclass's properties tagged with the header attribute, while the
 * header node itself carries no value.
 */
using System.Collections.Generic;
using System.IO;

namespace ValleVik.Image.Ecat
{
    abstract class EcatBaseHeader : EcatBlock, ValleVik.Common.ITreeNode
    {
        public abstract string  Name { get;}
            public EcatBaseHeader(int n, ByteOrder bo)
            : base(n, bo)
        { }

        public EcatBaseHeader(byte[] bytes, int n, ByteOrder bo)
            :base(bytes, n, bo)
        { }
        public EcatBaseHeader(FileInfo f, int n, ByteOrder bo)
            : base(f, n, bo)
        { }

        /// <summary>
        /// One node per [Header] property, with the value read at call time.
        /// </summary>
        public IList<ValleVik.Common.ITreeNode> Childs
        {
            get
            {
                List<ValleVik.Common.ITreeNode> l = new List<ValleVik.Common.ITreeNode>();
                // GetType() returns the runtime subclass, so its tagged public properties are
                // found; the list is rebuilt on every get.
                foreach (System.Reflection.PropertyInfo pi in GetType().GetProperties())
                {
                    if (pi.IsDefined(typeof(HeaderAttribute), false))
                        l.Add(new HeaderNode(pi.Name, pi.GetValue(this, null)));
                }
                return l;
            }
        }

        /// <summary>
        /// A header acts only as a branch node: Value always reads null and assignments are
        /// discarded.
        /// </summary>
        public object Value
        {
            get { return null; }
            set { }
        }
    }
}
