namespace ValleVik.Modeling
{
    /// <summary>
    /// A modeling component with attributed settings: models, fit processes, optimizers and metrics.
    /// </summary>
    public interface IModelingComponent
    {
        void Init();
        void Reset();
    }
}
