/*
 * Pairs two arrays as ArrayStatistics and derives from them their covariance and the least-squares
 * line of y on x.
 */
namespace ValleVik.Statistics
{
    /// <summary>
    /// Encapsulates basic statistics regarding the relationship of two data arrays.
    /// </summary>
    public class Relations
    {
        private readonly ArrayStatistics x;

        private readonly ArrayStatistics y;
        
        private double covar = double.NaN;

        public Relations(double[] a, double[] b)
        {
            this.x = new ArrayStatistics(a);
            this.y = new ArrayStatistics(b);
        }

        public ArrayStatistics XProperties
        {
            get { return this.x; }
        }
        public ArrayStatistics YProperties
        {
            get { return this.y; }
        }
        /// <summary>
        /// Covariance is the sum of the xy products over n minus the product of the means.
        /// </summary>
        public double Covariance
        {
            get
            {
                if (double.IsNaN(this.covar))
                {
                    // This is the population covariance, divided by n, and it is cached with NaN
                    // as the unset marker.
                    this.covar = (SumOfProducts(x, y) / x.Length) - this.x.Mean * this.y.Mean;
                }
                return this.covar;
            }
        }

        public double RegressionCoefficient
        {
            // Rescales x's sample variance by (n − 1)/n into a population variance to match
            // Covariance, which gives the least-squares slope. For x {1,2,3} and y {2,4,6}, the
            // covariance is 28/3 − 8 = 4/3 and the variance is 1 × 2/3. That gives a slope of 2
            // and a constant of 4 − 2 × 2 = 0.
            get { return this.Covariance / (this.x.Variance * (this.x.Length - 1) / this.x.Length); }
        }
        public double RegressionConstant
        {
            get { return this.y.Mean - this.RegressionCoefficient * this.x.Mean; }
        }

        /// <summary>
        /// Loops over q's length, so r must hold at least as many values as q.
        /// </summary>
        private static double SumOfProducts(ArrayStatistics q, ArrayStatistics r)
        {
            double sumOfProducts = 0;
            for (int i = 0; i < q.Length; i++)
            {
                sumOfProducts += q[i] * r[i];
            }
            return sumOfProducts;
        }
    }
}
