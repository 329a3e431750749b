using System;

namespace ValleVik.Image
{
    public class ByteOrder
    {
        public static ByteOrder LittleEndian = new ByteOrder(true, "Little endian");
        public static ByteOrder BigEndian = new ByteOrder(false, "Big endian");
        public static ByteOrder MiddleEndian = new Mixed();
        public static ByteOrder Vax = new VaxOrder();

        /// <summary>
        /// Either LittleEndian or BigEndian, so a reference comparison against those two fields
        /// tells whether data is already native.
        /// </summary>
        public static ByteOrder MachineOrder = BitConverter.IsLittleEndian ? LittleEndian : BigEndian;

        private bool swapNeeded;
        private string name;

        /// <summary>
        /// Constructs a little-endian based byte order with the given name.
        /// </summary>
        /// <param name="n"></param>
        protected ByteOrder(string n)
            : this(true, n)
        { }


        /// <summary>
        /// Constructs a new byte order.
        /// </summary>
        /// <param name="littleEndian"></param>
        private ByteOrder(bool littleEndian, string n)
        {
            // A swap is needed only when the data order differs from the machine's: little-endian
            // data on a little-endian machine gives false, and big-endian data on the same machine
            // gives true.
            this.swapNeeded = littleEndian ^ BitConverter.IsLittleEndian;
            this.name = n;
        }


        /// <summary>
        /// Returns the name of the byte order.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Returns a new byte order where bytes are inverted, 
        /// i.e. a big-endian data will be swapped to little-endian.
        /// </summary>
        /// <returns></returns>
        public ByteOrder InvertBytes()
        {
            // Since swapNeeded is the data flag XOR the machine flag, XOR with the inverted
            // machine flag yields the opposite data flag. For example, little-endian data on a
            // little-endian machine gives false ^ false = false, which is big-endian. The result
            // is a plain unnamed order, so the extra 16-bit step of the Mixed and VAX orders is
            // not carried over.
            return new ByteOrder(swapNeeded ^ !BitConverter.IsLittleEndian, string.Empty);
        }

        public void ToMachineOrder(byte[] buffer, DataEncoding dt)
        {
            // The whole buffer is converted, so its length is expected to be a multiple of the
            // value size.
            ToMachineOrder(buffer, 0, buffer.Length, (int)dt.BytesPerValue);
        }

        public void ToDataTypeOrder(byte[] buffer, DataEncoding dt)
        {
            ToDataTypeOrder(buffer, 0, buffer.Length, (int)dt.BytesPerValue);
        }

        /// <summary>
        /// Converts bytes to machine byte order.
        /// </summary>
        /// <param name="buffer">buffer that contains the data</param>
        /// <param name="bytes">number of bytes per value (can not be odd except for 1)</param>
        public virtual void ToMachineOrder(byte[] buffer, int offset, int end, int bytes)
        {
            if (swapNeeded)
            {
                Swap(buffer, offset, end, bytes);
            }
        }

        /// <summary>
        /// Converts bytes to data type byte order.
        /// </summary>
        /// <param name="buffer">buffer that contains the data</param>
        /// <param name="bytes">number of bytes per value (can not be odd except for 1)</param>
        public virtual void ToDataTypeOrder(byte[] buffer, int offset, int end, int bytes)
        {
            if (swapNeeded)
            {
                Swap(buffer, offset, end, bytes);
            }
        }

        /// <summary>
        /// Swaps the two 16-bit halves of a 4-byte value.
        /// </summary>
        /// <param name="buffer">buffer that contains bytes to swap</param>
        /// <param name="start">begin of the value</param>
        protected static void SwapWord(byte[] buffer, int start)
        {
            // Bytes [a b c d] become [c d a b]. The order within each 16-bit half is kept.
            byte a = buffer[start];
            buffer[start] = buffer[start + 2];
            buffer[start + 2] = a;

            a = buffer[start + 1];
            buffer[start + 1] = buffer[start + 3];
            buffer[start + 3] = a;
        }

        /// <summary>
        /// Swaps bytes order in a value.
        /// </summary>
        /// <param name="buffer">buffer that contains bytes</param>
        /// <param name="start">begin of the value</param>
        /// <param name="bytes">number of bytes in the value</param>
        protected static void Swap(byte[] buffer, int start, int bytes)
        {
            // Reverses the bytes from both ends toward the middle. With one byte, i equals j, so
            // nothing changes.
            for (int i = start, j = start + bytes - 1; i < j; i++, j--)
            {
                byte b = buffer[i];
                buffer[i] = buffer[j];
                buffer[j] = b;
            }
        }
        /// <summary>
        /// Swaps byte-order within a buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="bytes"></param>
        protected static void Swap(byte[] buffer, int start, int end, int bytes)
        {
            // end is exclusive, and each step covers one whole value starting at i.
            for (int i = start; i < end; i += bytes)
            {
                Swap(buffer, i, bytes);
            }
        }

        public override string ToString()
        {
            return name;
        }

        #region Mixed Endian

        /// <summary>
        /// Middle-endian is little-endian based. Every 4- or 8-byte value also has the bytes of
        /// each 16-bit pair exchanged, so [a b c d] becomes [b a d c] on a little-endian machine.
        /// </summary>
        private class Mixed : ByteOrder
        {
            public Mixed() : base("Middle endian") { }

            public override void ToDataTypeOrder(byte[] buffer, int offset, int end, int bytes)
            {
                base.ToDataTypeOrder(buffer, offset, end, bytes);
                // Values of 1 or 2 bytes get no pair exchange. Only sizes divisible by 4 are
                // treated as middle-endian.
                if (bytes % 4 == 0)
                {
                    // Works in 2-byte steps across the range regardless of the value size.
                    Swap(buffer, offset, end, 2);
                }
            }

            public override void ToMachineOrder(byte[] buffer, int offset, int end, int bytes)
            {
                base.ToMachineOrder(buffer, offset, end, bytes);
                if (bytes % 4 == 0)
                {
                    Swap(buffer, offset, end, 2);
                }
            }
        }


        #endregion

        #region VAX Order

        /// <summary>
        /// VAX order is little-endian based. A 4-byte value also has its 16-bit halves exchanged.
        /// </summary>
        private class VaxOrder : ByteOrder
        {
            public VaxOrder() : base("VAX") { }

            public override void ToDataTypeOrder(byte[] buffer, int offset, int end, int bytes)
            {
                base.ToDataTypeOrder(buffer, offset, end, bytes);
                // Only 4-byte values get the half exchange. 8-byte and smaller values receive just
                // the base conversion.
                if (bytes == 4)
                {
                    // offset is a local copy here, so advancing it does not affect the caller.
                    for (; offset < end; offset += bytes)
                    {
                        SwapWord(buffer, offset);
                    }
                }
            }

            public override void ToMachineOrder(byte[] buffer, int offset, int end, int bytes)
            {
                base.ToMachineOrder(buffer, offset, end, bytes);
                if (bytes == 4)
                {
                    for (; offset < end; offset += bytes)
                    {
                        SwapWord(buffer, offset);
                    }
                }
            }
        }


        #endregion
    }
}
