using System;

using ValleVik.Image.Interface;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is ulong (8 bytes). Sources of every other supported width can only clamp at
    /// zero.
    /// </summary>
    sealed class UInteger64Bit : UnsignedInteger
    {
        public UInteger64Bit(DataEncoding.SupportedTypes t) : base(t) { }

        /// <summary>
        /// Same contract as the other formats: an empty array leaves min at Double.MaxValue and max
        /// at Double.MinValue. Each ulong is widened to double, so values above 2^53 lose low bits
        /// in min, max and sum.
        /// </summary>
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;

            ulong[] vals = a as ulong[];
            foreach (ulong v in vals)
            {
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        
        /// <summary>
        /// The source is treated as ulong[]; t picks the destination format and its clamping rules.
        /// </summary>
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as ulong[], sOffset, d, dOffset, count);
        }

        #region Type Bounaries & Size
        public override ushort BytesPerValue
        {
            get { return 8; }
        }
        public override double TypeMax
        {
            // The double conversion rounds up to 18446744073709551616 (2^64), one above the true
            // maximum.
            get { return ((double)UInt64.MaxValue); }
        }
        public override double TypeMin
        {
            get { return (double)UInt64.MinValue; }
        }
        /// <summary>
        /// The element must be exactly ulong for the unbox to succeed.
        /// </summary>
        public override double GetValue(Array a, int i)
        {
            return((ulong) a.GetValue(i));
        }
        #endregion
        #region Conversion from Native
        #region Array Create Method
        public override Array CreateNativeArray(int n) 
        {
            return new ulong[n];
        }
        #endregion
        #region Integer Version
        
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt64</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(SByte[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                SByte sv = s[sOffset++];
                if (sv < 0)
                    dd[dOffset] = UInt64.MinValue;
                else
                    dd[dOffset] = (ulong) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt64</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int16[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                Int16 sv = s[sOffset++];
                if (sv < 0)
                    dd[dOffset] = UInt64.MinValue;
                else
                    dd[dOffset] = (ulong) sv;
                ++dOffset;
            }
        }
        
        
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt64</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int32[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                Int32 sv = s[sOffset++];
                if (sv < 0)
                    dd[dOffset] = UInt64.MinValue;
                else
                    dd[dOffset] = (ulong) sv;
                ++dOffset;
            }
        }
        /// <summary>
        /// Integer copying method - clamps to the Min/Max of the data array
        /// </summary>
        /// <param name="s">Source array</param>
        /// <param name="sOffset">Offset in src</param>
        /// <param name="d">Expected to be of type UInt64</param>
        /// <param name="dOffset">Offset in dst</param>
        /// <param name="count">Number of elements</param>
        public override void CopyToNative(Int64[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                Int64 sv = s[sOffset++];
                if (sv < 0)
                    dd[dOffset] = UInt64.MinValue;
                else
                    dd[dOffset] = (ulong) sv;
                ++dOffset;
            }
        }
        #endregion
        #region Real Version
        /// <summary>
        /// The ulong range and a fallback of 0 go with each value; the cast truncates any
        /// fractional part.
        /// </summary>
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (float)UInt64.MinValue, (float)UInt64.MaxValue, (float)UInt64.MinValue);
                dd[dOffset++] = (ulong) sv;
            }
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            ulong[] dd = d as ulong[];
            for (int i = 0; i < count; ++i)
            {
                Double sv = DataEncoding.DropSpecialValues(s[sOffset++], (double)UInt64.MinValue, (double)UInt64.MaxValue, (double)UInt64.MinValue);
                dd[dOffset++] = (ulong) sv;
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
            ulong[] dd = a as ulong[];
            while (count>0)
            {
                double nv = s.Scale(dd[offset]); 
                if (nv >= UInt64.MaxValue)
                    dd[offset] = UInt64.MaxValue;
                else if (nv < UInt64.MinValue)
                    dd[offset] = UInt64.MinValue;
                else
                    dd[offset] = (ulong)nv;
                --count;
                ++offset;
            }
        }
        #endregion
    }
}
