using System;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Array containing unpacked bytes.
    /// </summary>
    internal class PlainBytes : ByteArray
    {
        private byte[] data;
        private int readPosition = 0;

        /// <summary>
        /// Creates packed bytes from raw byte data
        /// </summary>
        /// <param name="b">Raw data bytes</param>
        /// <param name="index">Index of first byte to use</param>
        /// <param name="count">Count of bytes to use</param>
        public PlainBytes(byte[] b, int index, int count)
        {
            // Copies the range, so later changes to b do not reach this array.
            data = new byte[count];
            Buffer.BlockCopy(b, index, data, 0, count);
        }

        /// <summary>
        /// Creates packed bytes from array of bytes
        /// </summary>
        /// <param name="b">Data</param>
        /// <param name="index">Index of first byte to use</param>
        /// <param name="count">Count of bytes to use</param>
        public PlainBytes(IArray<byte> b, int index, int count)
        {
            data = new byte[count];
            // Takes count bytes from b starting at index.
            b.Read(data, 0, index, count);
        }

        /// <summary>
        /// Creates packed bytes from raw byte data
        /// </summary>
        /// <param name="b">Raw data bytes</param>
        /// <param name="index">Index of first byte to use</param>
        /// <param name="count">Count of bytes to use</param>
        /// <param name="step">Count of bytes to step</param>
        public PlainBytes(byte[] b, int index, int count, int step)
        {
            // Gathers every step-th byte starting at index. For index 1, count 3, step 2 it takes
            // b[1], b[3], b[5].
            data = new byte[count];
            for(int i=0; i < count; i++)
            {
                data[i] = b[index];
                index += step;
            }
        }

        #region IArray<byte> Members

        public long Length { get { return data.Length; } }

        /// <summary>
        /// Scatters into buffer every step bytes, the reverse of the strided constructor.
        /// </summary>
        public int Read(byte[] buffer, int index, long position, int count, int step)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[index] = data[position++];
                index += step;
            }
            // The cursor is advanced by count rather than set from position, so mixing positioned
            // and sequential reads gives different cursors than in StreamBytes.
            readPosition += count;
            return count;
        }
        public int Read(byte[] buffer, int index, long position, int count)
        {
            Buffer.BlockCopy(data, (int)position, buffer, index, count);
            readPosition += count;
            return count;
        }

        public byte this[int index] { get { return data[index]; } }
        #endregion

        #region IReadable<byte> Members

        /// <summary>
        /// Sequential read from the internal cursor, which ResetRead returns to zero.
        /// </summary>
        public int Read(byte[] buffer, int index, int length)
        {
            return Read(buffer, index, readPosition, length);
        }

        public void ResetRead()
        {
            readPosition = 0;
        }
        #endregion

        #region IArray<byte> Members

        public long PackedLength
        {
            get { return this.Length; }
        }

        #endregion
    }
}
