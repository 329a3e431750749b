using System.IO;

namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// Every constructor passes n and the byte order unchanged to EcatBlock.
    /// </summary>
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
        /// Always reads null, and assigned values are discarded.
        /// </summary>
        public object Value
        {
            get { return null; }
            set { }
        }
    }
}
