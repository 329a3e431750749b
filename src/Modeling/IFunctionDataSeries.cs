namespace ValleVik.Modeling
{
    /// <summary>
    /// Marks attributes of members that hold a data series (a curve) rather than a single value.
    /// </summary>
    public interface IFunctionDataSeries
    {
    }
}
