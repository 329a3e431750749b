using System;

namespace ValleVik
{
	/// <summary>
	/// EventArgs for transferring information on progress of a longer process. Has methods
	/// to describe the value as a string.
	/// </summary>
	public class ProgressEventArgs : System.EventArgs, IFormattable 
	{
		/// <summary>
		/// The percentage value [0,1]
		/// </summary>
		public float percent;
		
		/// <summary>
		/// Description of the process.
		/// </summary>
		public string description;
		
		/// <summary>
		/// Protected so that derived types can start from 0 % with an empty description.
		/// </summary>
		protected ProgressEventArgs() : this(0, String.Empty)
		{
			
		}

		public ProgressEventArgs(float p, string desc)
		{
			percent = p;
			description = desc;
		}

		/// <summary>
		/// The description stays null here, and the concatenation in ToString prints null as
		/// nothing.
		/// </summary>
		public ProgressEventArgs(float p)
		{
			this.percent = p;
		}

		/// <summary>
		/// Typically this value is shown with some kind indicator, so that the user can see what is happening.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToString(null);
		}

		public string ToString(string format)
		{
			return ToString(format, System.Globalization.CultureInfo.InvariantCulture);
		}

		public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			// percent is a fraction, so 0.25 with format "0" prints as "desc : 25 %".
			return description + " : " + (percent * 100).ToString(format, formatProvider) + " %";
		}

	}
}
