/*
 * Implements the DataEncoding operations for Int64 arrays on top of SignedInteger. Other encodings
 * copy into Int64 through the CopyToNative overloads here. UInt64 values are clamped directly,
 * while float, double and rescaled values all go through ToInt64, which keeps the top end of the
 * range from overflowing the cast.
 */
using System;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is Int64, eight bytes per value. Sources that Array.Copy cannot widen are
    /// clamped to the Int64 range here.
    /// </summary>
    sealed class Integer64Bit : SignedInteger
    {
        public Integer64Bit(DataEncoding.SupportedTypes t) : base(t) { }

        public override ushort BytesPerValue
        {
            get { return 8; }
        }
        public override double TypeMax
        {
            get { return Int64.MaxValue; }
        }
        public override double TypeMin
        {
            get { return Int64.MinValue; }
        }
        public override Array CreateNativeArray(int n)
        {
            return new Int64[n];
        }
        public override double GetValue(Array a, int i)
        {
            // Unboxing throws InvalidCastException unless the element is an Int64.
            return (Int64)a.GetValue(i);
        }
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            // An empty array leaves min Double.MaxValue, max Double.MinValue and sum 0.
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;
            foreach (Int64 v in a as Int64[])
            {
                if (v < min) min = v;
                if (v > max) max = v;
                // A double sum is exact only up to 2^53, so large values are added with rounding.
                sum += v;
            }
        }
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            // The target encoding's Int64[] overload does the conversion.
            t.CopyToNative(s as Int64[], sOffset, d, dOffset, count);
        }
        public override void CopyToNative(UInt64[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int64[] dd = d as Int64[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int64)Math.Min(s[sOffset++], (UInt64)Int64.MaxValue);
        }
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int64[] dd = d as Int64[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = ToInt64(s[sOffset++]);
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int64[] dd = d as Int64[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = ToInt64(s[sOffset++]);
        }
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            Int64[] dd = a as Int64[];
            for (; count > 0; count--, offset++)
                dd[offset] = ToInt64(s.Scale(dd[offset]));
        }
        /// <summary>
        /// (double)Int64.MaxValue rounds up to 2^63, which no Int64 holds, so the top is tested
        /// before the cast. NaN becomes 0.
        /// </summary>
        private static Int64 ToInt64(double v)
        {
            v = DropSpecialValues(v, Int64.MinValue, Int64.MaxValue, 0.0);
            // Values below the top are cast directly, which truncates toward zero.
            return v >= 9223372036854775807.0 ? Int64.MaxValue : (Int64)v;
        }
    }
}
