using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Marks a property as an input, which should have the value chosen by the user.
    /// </summary>
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field, AllowMultiple=false)]
    public class ValueInputAttribute : InputTypeAttribute
	{
	}
}
