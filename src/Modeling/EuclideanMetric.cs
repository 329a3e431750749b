/*
 * Computes the Euclidean distance between two vectors. The constructor is private, so the metric
 * is used through the single instance in the static Euclidean field.
 */
using System;

namespace ValleVik.Modeling
{
    [Metric(Name = "Euclid", Description = "Euclidean distance")]
    public class EuclideanMetric : BaseMetric
    {
        private EuclideanMetric()
        {
        }

        /// <summary>
        /// Sums the squared element differences over a's length, so b needs at least that many
        /// entries. For example, {0,0} against {3,4} gives sqrt(25) = 5.
        /// </summary>
        protected override double CalculateMetric(double[] a, double[] b)
        {
            double metric = 0;
            for (int i = 0; i < a.Length; i++)
            {
                double difference = a[i] - b[i];
                metric += (difference * difference);
            }

            return Math.Sqrt(metric);
        }

        public static readonly EuclideanMetric Euclidean = new EuclideanMetric();
    }
}
