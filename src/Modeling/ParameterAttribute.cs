using System;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Marks a property as an input, which should be shown with limited choices in the modeling plugin, now 'parameter'.
	/// This would generate a dropdown list or similar.
	/// </summary>
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field,AllowMultiple=false)]
	public class ParameterAttribute : InputTypeAttribute
	{	
	}
}
