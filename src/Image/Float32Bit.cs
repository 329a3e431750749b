/*
 * Implements the DataEncoding operations for float arrays: creating them, reading an element as
 * double, finding min, max and sum, copying, and rescaling in place. A copy is double-dispatched:
 * CopyToType passes the float array to the target encoding's CopyToNative overload for float, and
 * the target does the conversion.
 */
using System;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is Single, four bytes per value. Stored values are the physical values, so the
    /// scale factors are always slope 1 and intercept 0.
    /// </summary>
    sealed class Float32Bit : DataEncoding
    {
        public Float32Bit(DataEncoding.SupportedTypes t) : base(t) { }

        public override ushort BytesPerValue
        {
            get { return 4; }
        }
        public override double TypeMax
        {
            get { return float.MaxValue; }
        }
        public override double TypeMin
        {
            get { return float.MinValue; }
        }
        public override bool IsSignedType
        {
            get { return true; }
        }
        public override bool IsIntegerType
        {
            get { return false; }
        }
        public override Array CreateNativeArray(int n)
        {
            return new float[n];
        }
        public override double GetValue(Array a, int i)
        {
            // The unboxing cast throws InvalidCastException when the element is not a float.
            return (float)a.GetValue(i);
        }
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            // An empty array returns min Double.MaxValue, max Double.MinValue and sum 0.
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;
            // NaN fails both comparisons, so it never becomes min or max, but it turns sum into
            // NaN.
            foreach (float v in a as float[])
            {
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as float[], sOffset, d, dOffset, count);
        }
        /// <summary>
        /// Array.Copy does not narrow double to float, so this one is converted by hand.
        /// </summary>
        public override void CopyToNative(double[] s, int sOffset, Array d, int dOffset, int count)
        {
            float[] dd = d as float[];
            for (int i = 0; i < count; ++i)
                dd[dOffset++] = (float)s[sOffset++];
        }
        public override Scaling CalculateScaleFactors(double min, double max, bool useIntercept)
        {
            // min, max and useIntercept have no effect on the result.
            return new Scaling(1, 0);
        }
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            float[] dd = a as float[];
            // Scaled in double and narrowed back: slope 2 and intercept 1 turn 3.5 into 8, and a
            // result beyond the float range becomes infinity.
            for (; count > 0; count--, offset++)
                dd[offset] = (float)s.Scale(dd[offset]);
        }
    }
}
