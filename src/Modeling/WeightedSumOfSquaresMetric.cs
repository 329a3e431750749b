/*
 * Computes a sum of squared differences, with each term scaled by the matching entry of the public
 * Weights array. It reports the sum of the weights as its weighted length.
 */
namespace ValleVik.Modeling
{
    // this metric is NOT a thread safe metric

    [Metric(Name = "Weighted Sum of Squares", Description = "Weighted Sum of Squares")]
    public class WeightedSumOfSquaresMetric : BaseMetric
    {
        private double lastResult;

        [ValueInput(Name = "Weights")]
        public double[] Weights;

        /// <summary>
        /// Weights must hold at least a.Length entries. For example, a=1, b=3 and weight 0.5 give 4
        /// × 0.5 = 2.
        /// </summary>
        protected override double CalculateMetric(double[] a, double[] b)
        {
            lastResult = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double newMetric = (a[i] - b[i]);
                double square = (newMetric * newMetric)*Weights[i];
                lastResult += square;
            }

            return lastResult;
        }

        /// <summary>
        /// Sums every weight regardless of how many entries a has, so {0.5,2} gives 2.5.
        /// </summary>
        protected override double WeightedLength
        {
            get
            {
                double result = 0;
                foreach (double weight in Weights)
                {
                    result += weight;
                }

                return result;
            }
        }
    }
}
