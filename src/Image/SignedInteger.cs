namespace ValleVik.Image
{
    /// <summary>
    /// This class is meant to be base for integers
    /// in ValleVik.Image
    /// </summary>
    abstract class SignedInteger : IntegerDataType
    {
        /// <summary>
        /// Base class for integer data
        /// </summary>
        /// <param name="t">The supported type to create this class with</param>
        protected SignedInteger(DataEncoding.SupportedTypes t) : base(t) { }

        /// <summary>
        /// Is this a signed data type?
        /// </summary>
        public override bool IsSignedType
        {
            // Constant for every derived format, so sbyte and Int16 report signed regardless of
            // the SupportedTypes value passed in.
            get { return true; }
        }
    }
}
