/*
 * Implements the DataEncoding operations for Int32 arrays on top of SignedInteger. When another
 * encoding copies into Int32, its CopyToType calls one of the CopyToNative overloads here, chosen
 * by the source array type. The unsigned and Int64 overloads clamp to the Int32 limits, and the
 * float and double overloads pass each value, with those limits and 0.0, to DropSpecialValues.
 * Rescale reads, scales and stores each element in place.
 */
using System;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is Int32, four bytes per value. Sources that Array.Copy cannot widen are
    /// clamped to the Int32 range here.
    /// </summary>
    sealed class Integer32Bit : SignedInteger
    {
        public Integer32Bit(DataEncoding.SupportedTypes t) : base(t) { }

        public override ushort BytesPerValue
        {
            get { return 4; }
        }
        public override double TypeMax
        {
            get { return Int32.MaxValue; }
        }
        public override double TypeMin
        {
            get { return Int32.MinValue; }
        }
        public override Array CreateNativeArray(int n)
        {
            return new Int32[n];
        }
        public override double GetValue(Array a, int i)
        {
            // Unboxing throws InvalidCastException unless the element is an Int32.
            return (Int32)a.GetValue(i);
        }
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;
            // Values are summed as double, so a total past Int32.MaxValue does not wrap.
            foreach (Int32 v in a as Int32[])
            {
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            // The target encoding picks its Int32[] overload and does the conversion.
            t.CopyToNative(s as Int32[], sOffset, d, dOffset, count);
        }
        public override void CopyToNative(UInt32[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int32[] dd = d as Int32[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int32)Math.Min(s[sOffset++], (UInt32)Int32.MaxValue);
        }
        public override void CopyToNative(Int64[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int32[] dd = d as Int32[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int32)Math.Max(Math.Min(s[sOffset++], Int32.MaxValue), Int32.MinValue);
        }
        public override void CopyToNative(UInt64[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int32[] dd = d as Int32[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int32)Math.Min(s[sOffset++], (UInt64)Int32.MaxValue);
        }
        public override void CopyToNative(float[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int32[] dd = d as Int32[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int32)DropSpecialValues((double)s[sOffset++], Int32.MinValue, Int32.MaxValue, 0.0);
        }
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            Int32[] dd = d as Int32[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (Int32)DropSpecialValues(s[sOffset++], Int32.MinValue, Int32.MaxValue, 0.0);
        }
        /// <summary>
        /// Rescales in place, clamping to the Int32 range and truncating.
        /// </summary>
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            Int32[] dd = a as Int32[];
            for (; count > 0; count--, offset++)
                dd[offset] = (Int32)DropSpecialValues(s.Scale(dd[offset]), Int32.MinValue, Int32.MaxValue, 0.0);
        }
    }
}
