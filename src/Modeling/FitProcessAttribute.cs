namespace ValleVik.Modeling
{
    /// <summary>
    /// Modeling component fit process class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public class FitProcessAttribute : ModelingAttribute
    {
    }
}
