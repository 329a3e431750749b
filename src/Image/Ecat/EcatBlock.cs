/*
 * Wraps one 512-byte ECAT block, numbered from 1, in a HeaderBlock with a chosen byte order, and
 * writes it back at its own offset in a stream.
 */
using System.IO;
using ValleVik.Data.Sif;
using ValleVik.Image;
using static ValleVik.Common.Logger;

namespace ValleVik.Image.Ecat
{
    internal abstract class EcatBlock : HeaderBlock
    {
        //Ecat blocks are of fixed size 512 bytes/block.
        public const short BlockSize = 512;
        private int blockNumber;

        public EcatBlock(int block, ByteOrder bo) : base(BlockSize, bo)
        {
            this.blockNumber = block;
        }

        /// <summary>
        /// Block n starts at byte (n - 1) * 512, so block 1 is at 0 and block 3 at 1024.
        /// </summary>
        public EcatBlock(FileInfo f, int block, ByteOrder bo) : base(f, (block - 1) * BlockSize, BlockSize, bo)
        {
            this.blockNumber = block;
        }

        public EcatBlock(byte[] bytes, int block, ByteOrder bo) : base(bytes, bo)
        {
            this.blockNumber = block;
        }

        public void Write(Stream s)
        {
            Write(s, (blockNumber - 1) * BlockSize);
        }
    }
}
