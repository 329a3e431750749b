/*
 * Computes the Manhattan distance between two vectors, exposed through the single instance in the
 * static Manhattan field.
 */
using System;

namespace ValleVik.Modeling
{
    [Metric(Name = "Manhattan", Description = "Manhattan distance")]
    public class ManhattanMetric : BaseMetric
    {
        private ManhattanMetric()
        {
        }

        /// <summary>
        /// Adds the absolute differences over a's length. For example, {1,5} against {4,1} gives 3
        /// + 4 = 7.
        /// </summary>
        protected override double CalculateMetric(double[] a, double[] b)
        {
            double metric = 0;
            for (int i = 0; i < a.Length; i++)
            {
                metric += Math.Abs(a[i] - b[i]);
            }

            return metric;
        }

        public static readonly ManhattanMetric Manhattan = new ManhattanMetric();
    }
}
