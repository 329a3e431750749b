using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Convenience class to reduce typos in the attributes of the Attributes (escuse my french) :)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field,AllowMultiple=false)]
	public class DataInitializationAttribute :  InitializationTypeAttribute, IFunctionDataSeries
	{
	}
}
