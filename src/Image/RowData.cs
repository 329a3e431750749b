using System;
using System.Collections.Generic;
using ValleVik.Image.Masks;
using System.Collections;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Base implementation of row reader.
    /// </summary>
    public abstract class RowDataBase<T> : IEnumerableArray<T>
        where T : struct, IConvertible, IComparable
    {
        private long readPosition = 0;
        protected abstract int ReadData(T[] buffer, int index, long position, int count);

        #region IArray<byte> Members

        public abstract long Length { get; }

        public abstract T this[int index] { get; }

        #endregion

        #region IReadable<byte> Members

        public int Read(T[] buffer, int index, int length)
        {
            return Read(buffer, index, readPosition, length);
        }

        public void ResetRead()
        {
            readPosition = 0;
        }

        #endregion

        #region IReadable<byte> Members

        public int Read(T[] buffer, int index, long position, int count)
        {
            // The returned count is the requested count, while the cursor moves by what ReadData
            // reports.
            readPosition = position + ReadData(buffer, index, position, count);
            return count;
        }
        #endregion

        #region IEnumerable<byte> Members

        public abstract IEnumerator<T> GetEnumerator();

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }


    /// <summary>
    /// Packed row of one slice of image data.
    /// </summary>
    public class PackedRowData : RowDataBase<byte>
    {
        /// <summary>
        /// Threshold below which a byte plane is stored run-length encoded, so packing is used only
        /// when it saves at least a third.
        /// </summary>
        private const float RequiredPackRatio = (float)2 / 3;

        private ByteArray[] bytes;

        /// <summary>
        /// Create new packed row from raw data.
        /// </summary>
        /// <param name="b">Raw data bytes</param>
        /// <param name="index">Starting byte</param>
        /// <param name="count">Count of data bytes to use</param>
        /// <param name="bpv">Bytes per value for byte deinterleaving</param>
        public PackedRowData(byte[] b, int index, int count, int bpv)
        {
            this.bytes = new ByteArray[bpv];
            for (int i = 0; i < bpv; i++)
            {
                // Plane i holds the bytes at offsets i, i+bpv, and so on. For count 7 and bpv 2,
                // plane 0 gets 4 bytes and plane 1 gets 3.
                int length = GetByteIndex(count, i);
                ByteArray b1;
                if (PackedBytes.PackRatio(b, index + i, length, bpv) < (double)2 / 3)
                    b1 = new PackedBytes(b, index + i, length, bpv);
                else b1 = new PlainBytes(b, index + i, length, bpv);
                bytes[i] = b1;
            }
        }

        /// <summary>
        /// Get index of item if separated to multiple arrays for bytes per value
        /// </summary>
        /// <param name="index">byte index</param>
        /// <param name="byteNo">Byte number</param>
        /// <returns>Byte index</returns>
        private int GetByteIndex(long index, int byteNo)
        {
            int bpv = this.bytes.Length;
            // Number of offsets below index that fall in plane byteNo, a ceiling division. For bpv
            // 2 and index 3: plane 0 gives 2 and plane 1 gives 1.
            return (int)((bpv + index - byteNo - 1) / bpv);
        }

        protected override int ReadData(byte[] buffer, int index, long position, int count)
        {
            int read = 0;
            int i = 0;
            foreach (ByteArray item in this.bytes)
            {
                // Each plane writes every bpv-th slot starting at its first slot in the range, so the
                // values are put back together in order.
                int bpv = bytes.Length;
                int start = GetByteIndex(position, i);
                read += item.Read(buffer, index + (int)((i - position % bpv + bpv) % bpv), start, GetByteIndex(position + count, i) - start, bpv);
                i++;
            }
            return read;
        }

        #region IArray<byte> Members

        public long PackedLength
        {
            get {
                long l = 0;
                foreach (ByteArray item in this.bytes)
                    l += item.PackedLength;
                return l;
            }
        }

        #endregion
        public override long Length
        {
            // Total byte count over all planes.
            get {
                long l = 0;
                foreach (ByteArray item in this.bytes)
                    l += item.Length;
                return l;
            }
        }

        public override byte this[int index]
        {
            // Byte k is in plane k mod bpv at position k / bpv.
            get { return this.bytes[index % this.bytes.Length][index / this.bytes.Length]; }
        }

        public override IEnumerator<byte> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
            {
                // Yields bytes in their original order.
                yield return this[i];
            }
        }
    }

    /// <summary>
    /// Unpacked row of data for raw access.
    /// </summary>
    public class PlainRowData : RowDataBase<byte>
    {
        byte[] data;

        /// <summary>
        /// Create new unpacked row from raw data.
        /// </summary>
        /// <param name="b">Raw data bytes</param>
        /// <param name="index">Starting byte</param>
        /// <param name="count">Count of data bytes to use</param>
        public PlainRowData(IArray<byte> a, int index, int count)
        {
            data = new byte[count];
            a.Read(data, 0, index, count);
        }

        public PlainRowData(Array a, int index, int count, DataType t)
        {
            data = new byte[count];
            // Converts the typed source array to 8-bit values while copying.
            t.Encoding.CopyToType(a, index, data, 0, count, DataEncoding.UInt8Bits);
        }

        public override long Length
        {
            get { return data.Length; }
        }


        protected override int ReadData(byte[] buffer, int index, long position, int count)
        {
            Buffer.BlockCopy(this.data, (int)position, buffer, index, count);
            return count;
        }

        public override byte this[int index]
        {
            get { return this.data[index]; }
        }

        public override IEnumerator<byte> GetEnumerator()
        {
            return ((IEnumerable<byte>)data).GetEnumerator();
        }
    }

    /// <summary>
    /// Has data in reverse way. From end to start.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class FlippedRowData<T> : RowDataBase<T>
        where T : struct, IConvertible, IComparable
    {
        private RowDataBase<T> row;

        private static void Flip(T[] buffer, int index, int count)
        {
            // end starts at index + count - 1, the last element read.
            for (int start = index, end = index + count - 1; start < end; start++, end--)
            {
                T tmp = buffer[start];
                buffer[start] = buffer[end];
                buffer[end] = tmp;
            }
        }

        #region ImageRow<T> Members

        protected override int ReadData(T[] buffer, int index, long position, int count)
        {
            int res = row.Read(buffer, index, position, count);
            Flip(buffer, index, count);
            return res;
        }

        public override long Length
        {
            get { return row.Length; }
        }

        public override T this[int index]
        {
            // Mirrors the index so 0 reads the last element of the wrapped row.
            get { return row[(int)Length - index - 1]; }
        }

        public override IEnumerator<T> GetEnumerator()
        {
            for (int i = (int)Length; i > 0; )
            {
                yield return row[--i];
            }
        }
        #endregion

    }

    /// <summary>
    /// Presents 2D data in the design of 1D data for linear processing
    /// </summary>
    class PlaneData<T> : IEnumerableArray<T>
        where T : struct, IConvertible, IComparable
    {
        private IList<IEnumerableArray<T>> rows;
        private long readPosition = 0;
        #region IArray<byte> Members

        public long Length
        {
            get
            {
                long length = 0;
                foreach (RowDataBase<T> row in this.rows)
                    length += row.Length;

                return length;
            }
        }

        public int Read(T[] buffer, int index, long position, int count)
        {
            int read = 0;
            int row = 0;
            // rowPos ends as the cumulative length through the row that holds position.
            long rowPos = rows[0].Length;
            while (rowPos <= position && row < rows.Count - 1)
            {
                rowPos += rows[++row].Length;
            }
            
            // Calculate offset of position in the row
            rowPos = position - (rowPos - rows[row].Length);

            int readInCurrentRow=0;
            while (read < count)
            {
                // Each pass reads at most what is left in the current row, then continues at the
                // start of the next row.
                readInCurrentRow = (int)Math.Min(count - read, this.rows[row].Length - rowPos);
                int rd = this.rows[row].Read(buffer, index, rowPos, readInCurrentRow);
                index += rd;
                read += rd;
                // In while the rowPos is always known, becouse after the first part of row, the second is in row start.
                rowPos = 0;
                row++;
            }
            return read;
        }

        public T this[int index]
        {
            get
            {
                int row = 0;
                long rowPos = rows[0].Length;
                while (rowPos <= index)
                {
                    rowPos += rows[++row].Length;
                }

                // Calculate offset of index in the row
                rowPos = index - (rowPos - rows[row].Length);

                return rows[row][(int)rowPos];
            }
        }
        #endregion

        #region IReadable<byte> Members

        public int Read(T[] buffer, int index, int length)
        {
            int read = Read(buffer, index, readPosition, length);
            readPosition += read;
            return read;
        }

        public void ResetRead()
        {
            readPosition = 0;
        }
        #endregion

        #region IEnumerable<byte> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Each row must be a RowDataBase<T>; the cast fails at run time otherwise.
            foreach (RowDataBase<T> r in rows)
                foreach (T v in r)
                    yield return v;
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
