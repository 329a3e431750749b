namespace ValleVik.ROI
{
    /// <summary>
    /// <see cref="ROICalculator"/> for returning max value.
    /// </summary>
    public class ROICalculator_Max : ROICalculator
    {
        private double[] res;

        /// <summary>
        /// Initializes a new instance of the <see cref="ROICalculator_Max"/> class with length 1.
        /// </summary>
        public ROICalculator_Max()
        {
            this.SetLength(1);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ROICalculator_Max"/> class, with a value length.
        /// </summary>
        /// <param name="length">The value length.</param>
        public ROICalculator_Max(int length)
        {
            this.SetLength(length);
        }

        /// <summary>
        /// Updates the calculation by a new highest value, if such exists.
        /// </summary>
        /// <param name="value">The value.</param>
        public override void AddValue(float[] value)
        {
            // The value array must hold at least Length elements, or an IndexOutOfRangeException
            // is thrown.
            for (int i = 0; i < Length; ++i)
            {
                if (value[i] > res[i])
                {
                    res[i] = value[i];
                }
            }
        }
        /// <summary>
        /// The result.
        /// </summary>
        /// <returns>Highest of the observed values.</returns>
        public override double[] GetResult()
        {
            return res;
        }
        /// <summary>
        /// Sets the length of the value.
        /// </summary>
        /// <param name="length">The length.</param>
        public override void SetLength(int length)
        {
            this.Length = length;
            // Changing the length throws away any maximum collected so far.
            res = new double[this.Length];
            for (int i = 0; i < Length; ++i)
            {
                // Starting at MinValue lets the first value added always replace the start value.
                // If no values are ever added, MinValue is returned.
                res[i] = double.MinValue;
            }
        }
    }
}
