/*
 * Base for fit metrics: derived classes supply CalculateMetric, and Calculate records its result
 * and the input length so MSE and STD describe the most recent call. ToString shows the Name of
 * the MetricAttribute on the concrete type.
 */
using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public abstract class BaseMetric : IFitMetric
    {
        double lastResult;
        double lastLength;

        protected abstract double CalculateMetric(double[] a, double[] b);

        #region IFitMetric Members

        public double Calculate(ISeries a, ISeries b)
        {
            return Calculate(a.GetValues(), b.GetValues());
        }

        public double Calculate(double[] a, double[] b)
        {
            lastLength = a.Length;
            // MSE divides this by WeightedLength, so a result of 8 over 2 points gives MSE 4 and
            // STD 2. Before any call both stored values are 0 and MSE is NaN.
            lastResult = CalculateMetric(a, b);
            return lastResult;
        }

        public virtual void Init()
        {
        }

        public virtual void Reset()
        {
        }

        #endregion

        public override string ToString()
        {
            // Throws IndexOutOfRangeException when the concrete type carries no MetricAttribute,
            // inherited ones included.
            MetricAttribute ma = (MetricAttribute)GetType().GetCustomAttributes(typeof(MetricAttribute), true)[0];
            return ma.Name;
        }

        protected virtual double WeightedLength { get { return lastLength; } }

        [ValueOutput(Name = "STD", Description = "Standard deviation")]
        public double STD { get { return Math.Sqrt(MSE); } }

        [ValueOutput(Name = "MSE", Description = "Mean squared error")]
        public double MSE { get { return lastResult / WeightedLength; } }
    }
}
