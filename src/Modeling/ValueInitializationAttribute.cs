using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Class used to mark a member variable as a parameter input var
    /// </summary>
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field,AllowMultiple=false)]
	public class ValueInitializationAttribute : InitializationTypeAttribute
	{
	}
}
