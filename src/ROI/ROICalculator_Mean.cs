namespace ValleVik.ROI
{
    /// <summary>
    /// Keeps a running sum per element; GetResult divides by the number of AddValue calls.
    /// </summary>
    public class ROICalculator_Mean:ROICalculator
    {
        double[] res;
        int num = 0;

        /// <summary>
        /// Creates new ROI mean calculator
        /// </summary>
        public ROICalculator_Mean() { SetLength(1); }

        /// <summary>
        /// Creates new ROI mean calculator
        /// </summary>
        /// <param name="length">number of mean values which will be calculated</param>
        public ROICalculator_Mean(int length) { SetLength(length); }

        /// <summary>
        /// Adds new pixel values to the ROI
        /// </summary>
        /// <param name="value">pixel values from single image</param>
        public override void AddValue(float[] value)
        {
            // value must hold at least Length elements.
            for (int i = 0; i < Length; ++i) { res[i] += value[i]; }
            ++num;
        }

        /// <summary>
        /// Returns mean values
        /// </summary>
        /// <returns>mean values</returns>
        public override double[] GetResult()
        {
            double[] result = new double[Length];
            // Before any AddValue call num is zero, so each mean comes out as NaN.
            for (int i = 0; i < Length; ++i) { result[i] = res[i] / num; }
            return result;
        }

        /// <summary>
        /// Sets the number of mean values to be calculated in the ROI
        /// </summary>
        /// <param name="length">length of mean values</param>
        public override void SetLength(int length)
        {
            // Changing the length discards the sums gathered so far and the count.
            Length = length;
            res = new double[Length];
            num = 0;
        }
    }
}
