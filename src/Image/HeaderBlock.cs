using System;
using System.Text;
using System.IO;
using static ValleVik.Common.Logger;

namespace ValleVik.Image
{
    /// <summary>
    /// Base class providing functionality for reading and writing binary files in their native type representation
    /// </summary>
    internal abstract class HeaderBlock
    {

        /// <summary>
        /// Buffer of necessary size for converting between byte orders
        /// </summary>
        private byte[] buffer = new byte[256];

        /// <summary>
        /// Array holding bytes
        /// </summary>
        private ByteSource bytes;

        /// <summary>
        /// Construct a block around a byte array.
        /// </summary>
        /// <param name="bs">Byte array object</param>
        private HeaderBlock(ByteSource bs)
        {
            bytes = bs;
        }

        /// <summary>
        /// Construct a block around a segment of a file using the machine's byte order
        /// </summary>
        /// <param name="f">File to read from</param>
        /// <param name="start">Position to start</param>
        /// <param name="length">Number of bytes to get</param>
        protected HeaderBlock(FileInfo f, int start, int length) : this(f, start, length, ByteOrder.MachineOrder) { }

        /// <summary>
        /// Construct a block with a byte array
        /// </summary>
        /// <param name="bytes">Actual object to be read and written</param>
        protected HeaderBlock(byte[] bytes) : this(bytes, ByteOrder.MachineOrder) { }

        /// <summary>
        /// Construct a block with a byte array using the machine's byte order
        /// </summary>
        /// <param name="length">Number of bytes</param>
        protected HeaderBlock(int length) : this(length, ByteOrder.MachineOrder) { }

        /// <summary>
        /// Construct a datum around a segment of a file
        /// </summary>
        /// <param name="f">File to get bytes from</param>
        /// <param name="start">First byte</param>
        /// <param name="length">Numeber of bytes</param>
        /// <param name="bo">Byte order translation</param>
        protected HeaderBlock(FileInfo f, int start, int length, ByteOrder bo) : this(new ByteSource(f.FullName, start, length, new DataType(DataEncoding.Int8Bits, bo))) { }

        /// <summary>
        /// Construct around a byte array.
        /// </summary>
        /// <param name="bytes">Byte array object</param>
        /// <param name="bo">Byte order.  Bytes will be swapped if necessary when reading.</param>
        protected HeaderBlock(byte[] bytes, ByteOrder bo) : this(new ByteSource(bytes, new DataType(DataEncoding.Int8Bits, bo))) { }

        /// <summary>
        /// Construct a block with a byte array of particular length
        /// </summary>
        /// <param name="length">Number of bytes</param>
        /// <param name="bo">Order of the bytes</param>
        protected HeaderBlock(int length, ByteOrder bo) : this(new byte[length], bo) { }

        /// <summary>
        /// Set the underlying bytes and do byte order conversions as required
        /// </summary>
        /// <param name="bytes">Input byte array</param>
        /// <param name="index">Position in the array to write</param>
        /// <param name="count">Number of elements to write</param>
        private void Set(byte[] bytes, int index, int count)
        {
            // Converts the native byte order of the value to the block's order before it is copied
            // in place.
            ByteOrder.ToDataTypeOrder(bytes, 0, count, count);
            Buffer.BlockCopy(bytes, 0, GetBytes(), index, count);
        }

        /// <summary>
        /// Read bytes to a buffer
        /// </summary>
        /// <param name="index">First byte index</param>
        /// <param name="count">Number of bytes</param>
        private void ReadToBuffer(int index, int count)
        {
            ReadToBuffer(index, count, this.ByteOrder);
        }

        /// <summary>
        /// Read bytes to a buffer
        /// </summary>
        /// <param name="index">First byte index</param>
        /// <param name="count">Number of bytes</param>
        /// <param name="order">Byte order</param>
        private void ReadToBuffer(int index, int count, ByteOrder order)
        {
            // The shared 256-byte buffer limits a single read to 256 bytes. Because it is shared,
            // concurrent reads on one block can interfere with each other.
            Buffer.BlockCopy(GetBytes(), index, buffer, 0, count);
            order.ToMachineOrder(buffer, 0, count, count);
        }

        /// <summary>
        /// Get the bytes in this block.
        /// </summary>
        /// <returns>An array of bytes</returns>
        protected byte[] GetBytes()
        {
            return bytes.GetBytes();
        }

        /// <summary>
        /// Gets and sets the byte order of the block read
        /// </summary>
        public ByteOrder ByteOrder
        {
            get
            {
                return bytes.DataType.ByteOrder;
            }
            set
            {
                bytes.DataType.ByteOrder = value;
            }
        }

        /// <summary>
        /// Replaces the data type with a copy in the opposite byte order. The bytes already held
        /// are not changed.
        /// </summary>
        public void ChangeByteOrder()
        {
            bytes.DataType = bytes.DataType.ChangeByteorder();
        }

        /// <summary>
        /// Write this content to a byte source
        /// </summary>
        /// <param name="s">Stream to write</param>
        public void Write(Stream s, int pos)
        {
            bytes.WriteToStream(s, pos, false);
        }

        public void Write()
        {
            bytes.WriteToStream(false);
        }

        /// <summary>
        /// Set byte
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <param name="b">Byte value</param>
        public void SetByte(int index, byte b)
        {
            GetBytes()[index] = b;
        }
        /// <summary>
        /// Set signed byte
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <param name="s">Signed byte value</param>
        public void SetSByte(int index, sbyte s)
        {
            GetBytes()[index] = (byte)s;
        }
        /// <summary>
        /// Set ascii character
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <param name="c">Character value</param>
        public void SetAsciiChar(int index, char c)
        {
            GetBytes()[index] = (byte)c;
        }

        /// <summary>
        /// Copies at most count characters. Bytes past the end of the string keep their old
        /// contents and are not padded with zeros.
        /// </summary>
        public void SetAsciiString(int index, int count, string s)
        {
            char[] c = s.ToCharArray();

            int stringLength = count > s.Length ? s.Length : count;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(c, 0, stringLength), 0, this.GetBytes(), index, stringLength);
        }

        /// <summary>
        /// Set 2-byte character
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="c">Character value</param>
        public void SetChar(int index, char c)
        {
            // The character is written in machine order, with no conversion to the block's byte
            // order.
            Buffer.BlockCopy(BitConverter.GetBytes(c), 0, this.GetBytes(), index, 2);
        }

        /// <summary>
        /// Set 2-byte integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="s">Integer value</param>
        public void SetShort(int index, short s)
        {
            Set(BitConverter.GetBytes(s), index, 2);
        }

        /// <summary>
        /// Set 4-byte integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="i">Integer value</param>
        public void SetInt(int index, int i)
        {
            Set(BitConverter.GetBytes(i), index, 4);
        }

        /// <summary>
        /// Set 8-byte integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="l">Integer value</param>
        public void SetLong(int index, long l)
        {
            Set(BitConverter.GetBytes(l), index, 8);
        }

        /// <summary>
        /// Set 2-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="s">Integer value</param>
        public void SetUShort(int index, ushort s)
        {
            Set(BitConverter.GetBytes(s), index, 2);
        }

        /// <summary>
        /// Set 4-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="i">Integer value</param>
        public void SetUInt(int index, uint i)
        {
            Set(BitConverter.GetBytes(i), index, 4);
        }

        /// <summary>
        /// Set 8-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="l">Integer value</param>
        public void SetULong(int index, ulong l)
        {
            Set(BitConverter.GetBytes(l), index, 8);
        }

        /// <summary>
        /// Set 4-byte float
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="f">Float value</param>
        public void SetFloat(int index, float f)
        {
            Set(BitConverter.GetBytes(f), index, 4);
        }

        /// <summary>
        /// Set 8-byte floating point value
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="d">Floating-point value</param>
        public void SetDouble(int index, double d)
        {
            Set(BitConverter.GetBytes(d), index, 8);
        }

        /// <summary>
        /// Set a datatype array and do byte swapping in an optimized way
        /// </summary>
        /// <param name="a">Array of data to set (T)</param>
        /// <param name="index">Start index to set</param>
        /// <param name="totalBytes">Total bytes in array</param>
        public void SetArray(Array a, int index, int totalBytes)
        {
            // The array is copied first and then swapped in place inside the block. The element
            // size is totalBytes divided by the number of elements.
            Buffer.BlockCopy(a, 0, GetBytes(), index, totalBytes);
            ByteOrder.ToDataTypeOrder(GetBytes(), index, index + totalBytes, totalBytes / a.Length);
        }

        /// <summary>
        /// Set 4-byte float using the VAX emulation convention
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <param name="f">Float value</param>
        public void SetVaxFloat(int index, float f)
        {
            byte[] ba = BitConverter.GetBytes(f);
            // The VAX convention stores the exponent one higher than IEEE. Here that is done by
            // raising the top byte, which saturates at 255 with a warning.
            if (ba[3] < 255)
            {
                ba[3]++;
            }
            else
            {
                Log.Warn(this, "Overflow when converting to VAX float");
            }
            ByteOrder.Vax.ToDataTypeOrder(ba, 0, 4, 4);
            Buffer.BlockCopy(ba, 0, GetBytes(), index, 4);
        }

        /// <summary>
        /// Get ascii character code at byte
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Character that corresponds to the ascii code</returns>
        public char GetAsciiChar(int index)
        {
            return (char)GetBytes()[index];
        }

        /// <summary>
        /// Get bytes as ascii character string
        /// </summary>
        /// <param name="index">Position of bytes</param>
        /// <returns>String corresponding to the characters</returns>
        public string GetAsciiString(int index, int count)
        {
            // The string is cut at the first NUL, so fixed-width fields padded with zeros read
            // back without the padding.
            string s = Encoding.ASCII.GetString(GetBytes(), index, count);
            int eos = s.IndexOf('\0');
            if (eos >= 0)
            {
                s = s.Remove(eos);
            }
            return s;
        }

        /// <summary>
        /// Get a byte
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Byte value</returns>
        public byte GetByte(int index)
        {
            return GetBytes()[index];
        }

        /// <summary>
        /// Get a 2-byte character
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>2-byte character value</returns>
        public char GetChar(int index)
        {
            // Read in machine order, with no byte-order conversion, matching SetChar.
            return BitConverter.ToChar(GetBytes(), index);
        }

        /// <summary>
        /// Get byte and interpret it as a signed byte
        /// </summary>
        /// <param name="index">Byte position</param>
        /// <returns>Byte value as signed</returns>
        public sbyte GetSByte(int index)
        {
            return (sbyte)GetBytes()[index];
        }

        /// <summary>
        /// Get bytes as 2-byte signed integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public short GetShort(int index)
        {
            ReadToBuffer(index, 2);
            return BitConverter.ToInt16(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 4-byte signed integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public int GetInt(int index)
        {
            ReadToBuffer(index, 4);
            return BitConverter.ToInt32(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 8-byte signed integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public long GetLong(int index)
        {
            ReadToBuffer(index, 8);
            return BitConverter.ToInt64(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 2-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public ushort GetUShort(int index)
        {
            ReadToBuffer(index, 2);
            return BitConverter.ToUInt16(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 4-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public uint GetUInt(int index)
        {
            ReadToBuffer(index, 4);
            return BitConverter.ToUInt32(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 8-byte unsigned integer
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Integer value</returns>
        public ulong GetULong(int index)
        {
            ReadToBuffer(index, 8);
            return BitConverter.ToUInt64(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 4-byte floating point value
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Floating-point value</returns>
        public float GetFloat(int index)
        {
            ReadToBuffer(index, 4);
            return BitConverter.ToSingle(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 8-byte floating point value
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Floating-point value</returns>
        public double GetDouble(int index)
        {
            ReadToBuffer(index, 8);
            return BitConverter.ToDouble(this.buffer, 0);
        }

        /// <summary>
        /// Get bytes as 4-byte floating point using the VAX emulation convention
        /// </summary>
        /// <param name="index">Position of byte</param>
        /// <returns>Floating-point value</returns>
        public float GetVaxFloat(int index)
        {
            ReadToBuffer(index, 4, ByteOrder.Vax);
            // This reverses SetVaxFloat. The top byte is lowered, and when it is already 0 the
            // value is left as it is with a warning.
            if (buffer[3] > 0)
            {
                buffer[3]--;
            }
            else
            {
                Log.Warn(this, "Overflow when converting from VAX float");
            }

            return BitConverter.ToSingle(this.buffer, 0);
        }

        /// <summary>
        /// Get an array of data
        /// </summary>
        /// <typeparam name="T">Data Type to return</typeparam>
        /// <param name="index">Start byte index</param>
        /// <param name="count">Number of elements</param>
        /// <param name="totalBytes">Total bytes to read</param>
        /// <returns>An array of data</returns>
        public T[] GetArray<T>(int index, int count, int totalBytes)
            where T : struct
        {
            T[] array = new T[count];
            GetArray(array, 0, index, count, totalBytes);
            return array;
        }

        /// <summary>
        /// Get a filled array of data
        /// </summary>
        /// <typeparam name="T">Data type to read into</typeparam>
        /// <param name="buff">Array to read into</param>
        /// <param name="buffIndex">Index in the buffer array to start</param>
        /// <param name="index">Dataset index to start reading from</param>
        /// <param name="count">Number of data elements</param>
        /// <param name="totalBytes">Total number of bytes to read</param>
        /// <returns>Number of elements read</returns>
        public int GetArray<T>(T[] buff, int buffIndex, int index, int count, int totalBytes)
            where T : struct
        {
            // When the orders differ, the data is staged through the buffer, grown first if
            // totalBytes exceeds it. The element size passed in is totalBytes divided by count.
            if (this.ByteOrder != ByteOrder.MachineOrder)
            {
                if (totalBytes > buffer.Length) buffer = new byte[totalBytes];
                Buffer.BlockCopy(GetBytes(), index, buffer, 0, totalBytes);
                this.ByteOrder.ToMachineOrder(buffer, 0, totalBytes, totalBytes / count);
                Buffer.BlockCopy(buffer, 0, buff, buffIndex, totalBytes);
            }
            else
            {
                Buffer.BlockCopy(GetBytes(), index, buff, buffIndex, totalBytes);
            }
            return count;
        }
    }
}
