/*
 * Defines two sum-of-squared-error metrics, each with a private constructor and a static
 * singleton. One is the plain sum; the other is an internal variant that scales each error by the
 * observed value in a.
 */
namespace ValleVik.Modeling
{
    [Metric(Name = "Sum of Squares", Description = "Sum of Squares")]
    public class SumOfSquaresMetric : BaseMetric
    {
        private SumOfSquaresMetric()
        {
        }

        /// <summary>
        /// Returns the total without a square root, so {0,0} against {3,4} gives 25.
        /// </summary>
        protected override double CalculateMetric(double[] a, double[] b)
        {
            double metric = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double newMetric = a[i] - b[i];
                double square = (newMetric * newMetric);
                metric += square;
            }

            return metric;
        }

        public static readonly SumOfSquaresMetric SumOfSquares = new SumOfSquaresMetric();
    }

    [Metric(Name = "Sum of Squares", Description = "Sum of Squares")]
    class NormalizedSumOfSquaresMetric : BaseMetric
    {
        private NormalizedSumOfSquaresMetric()
        {
        }

        protected override double CalculateMetric(double[] a, double[] b)
        {
            double metric = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double value = a[i];
                double newMetric = value - b[i];
                // Only values outside [-1,1] scale the error, which avoids dividing by zero or by
                // a small magnitude. For example, a=4 and b=2 give (2/4)^2 = 0.25, and a=0.5 and
                // b=0 stay at 0.25.
                if (value > 1 || value < -1)
                {
                    newMetric /= value;
                }
                double square = (newMetric * newMetric);
                metric += square;
            }

            return metric;
        }

        public static readonly NormalizedSumOfSquaresMetric SumOfSquares = new NormalizedSumOfSquaresMetric();
    }
}
