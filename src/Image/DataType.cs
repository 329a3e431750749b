namespace ValleVik.Image
{
    /// <summary>
    /// Combination of a data encoding and a byte order
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// The byte order can change after construction, but the encoding is fixed.
        /// </summary>
        private ByteOrder byteOrder;
        private DataEncoding encoding;

        /// <summary>
        /// Creates a data type with the given encoding and byte order
        /// </summary>
        /// <param name="e">The data encoding</param>
        /// <param name="b">The byte order</param>
        public DataType(DataEncoding e, ByteOrder b)
        {
            byteOrder = b;
            encoding = e;
        }

        /// <summary>
        /// Creates a data type with the default encoding and the machine byte order
        /// </summary>
        public DataType() : this(DataEncoding.Default, ValleVik.Image.ByteOrder.MachineOrder)
        {
        }

        /// <summary>
        /// Gets or sets the byte order
        /// </summary>
        public ByteOrder ByteOrder
        {
            get { return byteOrder; }
            set { byteOrder = value; }
        }

        /// <summary>
        /// Gets the data encoding
        /// </summary>
        public DataEncoding Encoding
        {
            get { return encoding; }
        }

        /// <summary>
        /// Returns a new data type with the same encoding and the inverted byte order
        /// </summary>
        public DataType ChangeByteorder()
        {
            // Leaves this instance unchanged and returns a new one. The encoding instance is
            // shared, not copied.
            return new DataType(Encoding, byteOrder.InvertBytes());
        }

        /// <summary>
        /// Converts an encoding to a data type with the machine byte order
        /// </summary>
        public static implicit operator DataType(DataEncoding e)
        {
            return new DataType(e, ValleVik.Image.ByteOrder.MachineOrder);
        }

        /// <summary>
        /// Gets a new data type with the default encoding and the machine byte order
        /// </summary>
        public static DataType Default
        {
            // Each get builds a new object, so changing ByteOrder on the result never affects
            // later calls.
            get { return new DataType(); }
        }

        public override string ToString()
        {
            // Prints something like "Int16Bits" followed by the byte order's own text.
            return encoding.ToString() + " " + byteOrder.ToString();
        }
    }
}
