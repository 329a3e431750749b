namespace ValleVik.Modeling
{
	/// <summary>
	/// Base class for initilization type as opposed to input type
	/// </summary>
	public abstract class InitializationTypeAttribute : InputTypeAttribute
	{
	}
}
