using System;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Generic packed byte array. Packed as (value, count) pairs.
    /// </summary>
    internal class PackedBytes : ByteArray
    {
        private long length = 0;
        private long readPosition;

        /// <summary>
        /// Packed bytes. Bytes with same count are in the same data block. The value of the block determines the value of all bytes from this block.
        /// </summary>
        private byte[] bytes;

        /// <summary>
        /// Byte count of block.
        /// </summary>
        private byte[] counts;

        /// <summary>
        /// Creates instance from byte array.
        /// </summary>
        /// <param name="b">Bytes.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="count">Count.</param>
        /// <param name="step">Step of bytes.</param>
        public PackedBytes(byte[] b, int index, int count, int step)
        {
            // Run-length encodes: each run is stored as its value in bytes and its length in
            // counts at the same index.
            List<byte> bdata = new List<byte>();
            List<byte> cdata = new List<byte>();

            length = count;

            while (count > 0)
            {
                byte val = b[index];
                bdata.Add(val);

                byte blockCount = 0;

                // Runs are capped at 255 so the length fits in a byte; a longer run is split into
                // several blocks with the same value.
                while (count > 0 && blockCount < 255 && val == b[index])
                {
                    blockCount++;
                    count--;
                    index += step;
                }

                cdata.Add(blockCount);
            }

            bytes = bdata.ToArray();
            counts = cdata.ToArray();
        }

        /// <summary>
        /// Calculates how much the data are going tbe be compressed using packed bytes.
        /// </summary>
        /// <param name="b">Pixel values bytes.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="length">Count of bytes</param>
        /// <param name="step"></param>
        /// <returns>The packed length divided by original length. Value > 1 denodes the packing will make the data larger.</returns>
        public static double PackRatio(byte[] b, int index, int length, int step)
        {
            // Mirrors the constructor's run splitting but only counts two bytes per run. For 10
            // equal bytes the ratio is 2 / 10 = 0.2; for 10 all-different bytes it is 20 / 10 = 2.
            double packedLength = 0;
            for (int i = 0; i < length; )
            {
                byte val = b[index];

                byte blockCount = 0;
                for (; i < length && blockCount < 255 && val == b[index]; i++)
                {
                    blockCount++;
                    index += step;
                }
                packedLength += 2;
            }
            // A length of zero divides zero by zero and gives NaN.
            return packedLength / (double)length;

        }

        #region IArray<byte> Members

        /// <summary>
        /// Get length of the packed bytes.
        /// </summary>
        public long PackedLength
        {
            // Two bytes per run, matching what PackRatio counts.
            get { return this.bytes.Length + this.counts.Length; }
        }

        public long Length
        {
            get { return length; }
        }

        public int Read(byte[] buffer, int index, long position, int count)
        {
            return Read(buffer, index, position, count, 1);
        }

        public int Read(byte[] buffer, int index, long position, int count, int step)
        {
            // Walks whole blocks to find the one that holds position and the offset inside it.
            int block = 0;
            long blockCount = counts[block];
            // The comparison is strict, so a position equal to a block's count stays in that block
            // with startPos equal to its count, and zero bytes are taken from it.
            while (position > blockCount)
            {
                position -= blockCount;
                blockCount = counts[++block];
            }

            int read = Read(buffer, index, count, step, block, (int)position);
            readPosition += read;
            return read;
        }

        private int Read(byte[] buffer, int index, int count, int step, int block, int startPos)
        {
            // Determine, how much data is available in the current block
            long iterCount = counts[block] - startPos;
            int read = 0;

            // Stops when count is met or the blocks run out, so read can be less than count at the
            // end of the data.
            while (count > 0 && block < counts.Length)
            {
                byte val = bytes[block];

                // Truncate the iteration number to maximum number of data to load.
                iterCount = Math.Min(iterCount, count);
                // Decompress the data
                for (int i = 0; i < iterCount; i++)
                {
                    buffer[index] = val;
                    index += step;
                }

                // Move data pointers to next block
                read += (int)iterCount;
                count -= (int)iterCount;
                block++;
                if (block < counts.Length) iterCount = counts[block];
            }

            return read;
        }

        /// <summary>
        /// Get byte at given index.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                // Linear scan over runs. For counts {3, 2} index 4 reaches 5 at the second run.
                int cnt = 0;
                for (int i = 0; i < Length; i++)
                {
                    cnt += counts[i];
                    if (cnt > index) return bytes[i];
                }
                // An out-of-range index is logged and reads as zero instead of throwing.
                Logger.Log.Error(this, new ArgumentException("Index is out of bounds."));
                return 0;
            }
        }

        #endregion

        #region IReadable<byte> Members

        public int Read(byte[] buffer, int index, int length)
        {
            return Read(buffer, index, this.readPosition, length);
        }

        public void ResetRead()
        {
            this.readPosition = 0;
        }

        #endregion
    }
}
