/*
 * Marks a metric class; BaseMetric.ToString reads its Name.
 */
namespace ValleVik.Modeling
{
    public class MetricAttribute:ModelingAttribute 
    {
    }
}
