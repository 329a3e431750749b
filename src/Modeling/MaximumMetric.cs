/*
 * Metric giving the largest absolute difference between paired elements, used through the shared
 * Maximum instance.
 */
using System;

namespace ValleVik.Modeling
{
    [MetricAttribute(Name= "Maximum", Description="Maximum absolute deviation")]
    public class MaximumMetric:BaseMetric 
    {
        private MaximumMetric() : base() { }

        public static readonly MaximumMetric Maximum = new MaximumMetric(); 

        protected override double CalculateMetric(double[] a, double[] b)
        {
            // Starts at double.MinValue, so empty input returns that value; b must be at least as
            // long as a.
            double max = double.MinValue;
            for (int i = 0; i < a.Length; ++i)
            {
                double v = Math.Abs(a[i] - b[i]);
                if (max < v) { max = v; }
            }

            return max;
        }
    }
}
