using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// A fit process that fits data and returns the fitted parameters.
    /// </summary>
    public interface IFitProcess : IModelingComponent
    {
        ParameterList Run();
        IPlot LastFittedData { get; }
    }
}
