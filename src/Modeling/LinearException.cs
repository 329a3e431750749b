namespace ValleVik.Modeling
{
	using ValleVik.Common;
	
	/// <summary>
	/// Signals errors of the linear modelling code through the common exception type.
	/// </summary>
	class LinearException : JALTETORException
	{
		///<summary>Creates the exception with a default message.</summary>
		public LinearException()
			: base("No messsage"){}
		///<summary>Creates the exception with the given message.</summary>
		///
		///<param name="message">The error message that explains the reason for the exception.</param>
		public LinearException(string message)
			: base(message){}	

	}
}
