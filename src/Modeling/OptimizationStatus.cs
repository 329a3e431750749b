namespace ValleVik.Modeling
{
    /// <summary>
    /// State of an optimization after an iteration.
    /// </summary>
    public enum OptimizationStatus
    {
        Continue,
        MinimumFound,
        Abort
    }
}
