using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// A model that simulates data from its parameters.
    /// </summary>
    public interface IModel : IModelingComponent
    {
        ParameterList GetParameters();
        void SetParameters(ParameterList p);
        void SetSimulation(ISeries s, DataUnit u);
        ISeries Simulate();
    }
}
