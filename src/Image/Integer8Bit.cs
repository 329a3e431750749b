using System;

using ValleVik.Image.Interface;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is sbyte, range -128..127, one byte per value. Every wider source is clamped
    /// into that range.
    /// </summary>
    sealed class Integer8Bit : SignedInteger
    {
        public Integer8Bit(DataEncoding.SupportedTypes t) : base(t) { }

        /// <summary>
        /// An empty array leaves the min and max sentinels untouched and the sum at 0. A
        /// non-sbyte[] array gives null and the foreach throws.
        /// </summary>
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;

            sbyte[] vals = a as sbyte[];
            foreach (sbyte v in vals)
            {
                // Negative values compare correctly against the double sentinels because each
                // sbyte is widened first.
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        
        /// <summary>
        /// Passes the source on as sbyte[] so the overload chosen on t handles the signed 8-bit
        /// input.
        /// </summary>
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as sbyte[], sOffset, d, dOffset, count);
        }

        #region Type Bounaries & Size
        public override ushort BytesPerValue
        {
            get { return 1; }
        }
        public override double TypeMax
        {
            get { return 127.0; }
        }
        public override double TypeMin
        {
            // Matches SByte.MinValue; signed ranges are asymmetric, one more on the negative side.
            get { return -128.0; }
        }
        public override double GetValue(Array a, int i)
        {
            // The unbox requires the element to be exactly sbyte; a byte element would throw.
            return( (sbyte) a.GetValue(i));
        }
        #endregion
        #region Conversion from Native
        #region Array Create Method
        public override Array CreateNativeArray(int n) 
        {
            return new sbyte[n];
        }
        #endregion
        #region Integer Version
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Byte[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                Byte sv = s[sOffset++];
                if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt16[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                UInt16 sv = s[sOffset++];
                if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt32[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                // Values 0..127 pass through unchanged, and anything larger, such as 70000,
                // becomes 127.
                UInt32 sv = s[sOffset++];
                if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(UInt64[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                UInt64 sv = s[sOffset++];
                // SByte.MaxValue is cast to UInt64 because C# has no comparison between ulong and
                // a signed type.
                if (sv > (UInt64) SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }
        
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int16[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                Int16 sv = s[sOffset++];
                // Both bounds are checked since Int16 spans wider on both sides. For example, -300
                // becomes -128 and 300 becomes 127.
                if (sv < SByte.MinValue)
                    dd[dOffset] = SByte.MinValue;
                else if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int32[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                Int32 sv = s[sOffset++];
                if (sv < SByte.MinValue)
                    dd[dOffset] = SByte.MinValue;
                else if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }

        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type SByte</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int64[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                Int64 sv = s[sOffset++];
                // Int64 values are clamped the same way. Values from -128 to 127 keep their exact
                // value.
                if (sv < SByte.MinValue)
                    dd[dOffset] = SByte.MinValue;
                else if (sv > SByte.MaxValue)
                    dd[dOffset] = SByte.MaxValue;
                else
                    dd[dOffset] = (sbyte) sv;
                ++dOffset;
            }
        }

        #endregion
        #region Real Version
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                // The sbyte range and a fallback of 0 are passed; the cast then truncates toward
                // zero, so -2.9 becomes -2.
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (float) SByte.MinValue, (float) SByte.MaxValue, 0f);
                dd[dOffset++] = (sbyte) sv;
            }
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            sbyte[] dd = d as sbyte[];
            for (int i = 0; i < count; ++i)
            {
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (double)SByte.MinValue, (double)SByte.MaxValue, 0.0);
                // The same truncation applies to double input.
                dd[dOffset++] = (sbyte) sv;
            }
        }
        #endregion
        #endregion
        #region Scale
        /// <summary>
        /// Rescales, and then truncates into the 
        /// native data format
        /// </summary>
        /// <param name="a">array of native values</param>
        /// <param name="s">Scaling information</param>
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            sbyte[] dd = a as sbyte[];
            while (count>0)
            {
                // Scale receives the value widened from sbyte, so the result is a double that may
                // lie outside the sbyte range.
                double nv = s.Scale(dd[offset]); 
                if (nv > SByte.MaxValue)
                    dd[offset] = SByte.MaxValue;
                else if (nv < SByte.MinValue)
                    dd[offset] = SByte.MinValue;
                else
                    dd[offset] = (sbyte)nv;
                --count;
                ++offset;
            }
        }
        #endregion
    }
}
