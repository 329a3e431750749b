/*
 * Implements the DataEncoding operations for double arrays. CopyToType passes the double array to
 * the target encoding's CopyToNative overload for double, so the target decides how values are
 * narrowed or clamped.
 */
using System;

namespace ValleVik.Image
{
    /// <summary>
    /// Element type is Double, eight bytes per value. Stored values are the physical values, so the
    /// scale factors are always slope 1 and intercept 0.
    /// </summary>
    sealed class Float64Bit : DataEncoding
    {
        public Float64Bit(DataEncoding.SupportedTypes t) : base(t) { }

        public override ushort BytesPerValue
        {
            get { return 8; }
        }
        public override double TypeMax
        {
            get { return double.MaxValue; }
        }
        public override double TypeMin
        {
            get { return double.MinValue; }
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
            return new double[n];
        }
        public override double GetValue(Array a, int i)
        {
            // Unboxing throws InvalidCastException when the element is not a double.
            return (double)a.GetValue(i);
        }
        public override void ArrayStats(Array a, out double min, out double max, out double sum)
        {
            // With an empty array, min stays Double.MaxValue, max stays Double.MinValue and sum
            // stays 0.
            min = Double.MaxValue;
            max = Double.MinValue;
            sum = 0.0;
            foreach (double v in a as double[])
            {
                // NaN never wins either comparison, but any NaN makes sum NaN.
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;
            }
        }
        public override void CopyToType(Array s, int sOffset, Array d, int dOffset, int count, DataEncoding t)
        {
            t.CopyToNative(s as double[], sOffset, d, dOffset, count);
        }
        public override Scaling CalculateScaleFactors(double min, double max, bool useIntercept)
        {
            // The arguments have no effect on the result.
            return new Scaling(1, 0);
        }
        public override void Rescale(Array a, int offset, int count, Scaling s)
        {
            double[] dd = a as double[];
            // Scale already works in double, so nothing is narrowed; slope 2 and intercept 1 turn
            // 3.5 into 8.
            for (; count > 0; count--, offset++)
                dd[offset] = s.Scale(dd[offset]);
        }
    }
}
