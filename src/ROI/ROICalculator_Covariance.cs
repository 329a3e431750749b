namespace ValleVik.ROI
{
    /// <summary>
    /// <see cref="ROICalculator"/> for the covariance matrix of the added value vectors, divided
    /// by their number as Statistics.Relations does.
    /// </summary>
    public class ROICalculator_Covariance : ROICalculator
    {
        double[] sum;
        double[] products;
        int num = 0;

        public ROICalculator_Covariance() { SetLength(1); }

        public ROICalculator_Covariance(int length) { SetLength(length); }

        public override void AddValue(float[] value)
        {
            for (int i = 0; i < Length; ++i)
            {
                sum[i] += value[i];
                for (int j = 0; j < Length; ++j) { products[i * Length + j] += (double)value[i] * value[j]; }
            }
            ++num;
        }

        /// <summary>
        /// Returns the Length x Length covariance matrix in row-major order.
        /// </summary>
        public override double[] GetResult()
        {
            double[] result = new double[Length * Length];
            for (int i = 0; i < Length; ++i)
                for (int j = 0; j < Length; ++j)
                    result[i * Length + j] = products[i * Length + j] / num - (sum[i] / num) * (sum[j] / num);
            return result;
        }

        /// <summary>
        /// Sets the vector length and discards the values gathered so far.
        /// </summary>
        public override void SetLength(int length)
        {
            Length = length;
            sum = new double[Length];
            products = new double[Length * Length];
            num = 0;
        }
    }
}
