/*
 * Presents a window of a stream, starting at streamPosition and length bytes long, as a byte
 * array. Every read first seeks the stream to the window start plus the requested offset, so other
 * code moving the stream between calls does not shift later reads. readPosition records where the
 * last read ended, so the sequential Read can continue from it.
 */
using System.IO;

namespace ValleVik.Image
{
    internal class StreamBytes : ByteArray
    {
        private readonly long streamPosition;
        private readonly Stream stream;
        private readonly long length;
        private long readPosition;

        public StreamBytes(Stream s, long pos, long l)
        {
            stream = s;
            streamPosition = pos;
            length = l;
        }

        #region IArray<byte> Members

        public long PackedLength
        {
            get { return this.Length; }
        }

        public int Read(byte[] buffer, int index, long position, int count, int step)
        {
            // Offsets are relative to the window: with streamPosition 100, position 5 reads stream
            // byte 105.
            stream.Position = streamPosition + position;
            for (int i = 0; i < count; i++)
            {
                buffer[index] = (byte)stream.ReadByte();
                index += step;
            }
            readPosition = position + count;
            return count;
        }

        public long Length { get {return length; } }

        public int Read(byte[] buffer, int index, long position, int count)
        {
            stream.Position = streamPosition + position;
            // Stream.Read may return fewer than count bytes, so readPosition advances only by what
            // was actually read.
            int read = stream.Read(buffer, index, count);
            readPosition = position + read;
            return read;
        }

        public byte this[int index]
        {
            get
            {
                stream.Position = streamPosition + index;
                return (byte)stream.ReadByte();
            }
        }
        #endregion

        #region IReadable<byte> Members

        public int Read(byte[] buffer, int index, int length)
        {
            // Continues from wherever the last read of any overload ended.
            return Read(buffer, index, readPosition, length);
        }

        public void ResetRead()
        {
            readPosition = 0;
        }

        #endregion
    }
}
