namespace ValleVik.Modeling
{
	/// <summary>
	/// Class for output types
	/// </summary>
	public abstract class OutputTypeAttribute : ModelingAttribute
	{
	}
}
