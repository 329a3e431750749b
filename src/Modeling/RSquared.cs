/*
 * Computes the coefficient of determination of b against a. It treats a as the observed values and
 * uses a's mean for the total variation.
 */
namespace ValleVik.Modeling
{
    [Metric(Name = "R2", Description = "Coefficient of determination")]
    public class RSquared : BaseMetric
    {
        private RSquared()
        {
        }

        protected override double CalculateMetric(double[] a, double[] b)
        {
            // compute average
            double average = 0;
            foreach (double val in a)
            {
                average += val;
            }
            average /= a.Length;
            // now compute variance

            double divisor = 0;
            double divident = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double tempVar = a[i] - average;
                divisor += (tempVar * tempVar);
                double tempVar2 = (a[i] - b[i]);
                divident += (tempVar2 * tempVar2);
            }

            // This check runs before the zero-variance case, so a b that matches a exactly returns
            // 1 even when a is constant. An empty a also returns 1 here, because the loop never
            // runs.
            if (divident == 0) return 1;
            if (divisor == 0) return 0;

            // For example, a={1,2,3} and b={1,2,4} give mean 2, divisor 2, divident 1 and a result
            // of 0.5. A fit worse than the mean gives a negative result.
            return 1 - (divident / divisor);
        }

        public static readonly RSquared R2 = new RSquared();
    }
}
