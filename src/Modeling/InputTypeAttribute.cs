namespace ValleVik.Modeling
{
	/// <summary>
	/// Base class for all input type attributes
	/// </summary>
	public abstract class InputTypeAttribute : ModelingAttribute
	{
		/// <summary>
		/// Information about the default value.
		/// </summary>
		bool defaultValue;
		/// <summary>
		/// Get/Sets the information about the default value.
		/// </summary>
		public bool DefaultValue
		{
			// Only a flag; the default value itself is not stored here.
			get { return defaultValue; }
			set { defaultValue = value; }
		}
	}
}
