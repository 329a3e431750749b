using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Distance between simulated and measured values; lower is better.
    /// </summary>
    public interface IFitMetric : IModelingComponent
    {
        double Calculate(ISeries a, ISeries b);
        double Calculate(double[] a, double[] b);
    }
}
