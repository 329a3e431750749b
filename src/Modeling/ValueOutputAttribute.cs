using System;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Class used to mark a member variable as a binary output
	/// </summary>
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Field,AllowMultiple=false)]
	public class ValueOutputAttribute : OutputTypeAttribute
	{
	}
}
