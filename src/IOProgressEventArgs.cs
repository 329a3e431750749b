using System;

namespace ValleVik
{
	/// <summary>
	/// EventArgs for transferring information on the progress of an input/output operation between two concurrent threads. Has methods
	/// to describe the value as a string.
	/// </summary>
	public class IOProgressEventArgs : ProgressEventArgs
	{
		public enum OperationType : byte
		{
			Read,
			Write,
			Wait,
			Other	
		}
		
		public enum OperationStatus : byte
		{
			Progress,
			Ready
		}
		
		public OperationType Operation;
		public OperationStatus Status;

		/// <summary>
		/// Status always starts as Progress; the caller must set Ready.
		/// </summary>
		public IOProgressEventArgs(float p, string description, OperationType t) : base(p, description)
		{
			Operation = t;
			Status = OperationStatus.Progress;
		}

		/// <summary>
		/// Creates a new IOProgressEventArgs instance with OperationType as Other.
		/// </summary>
		/// <param name="p"></param>
		public IOProgressEventArgs(float p) : this(p, string.Empty, IOProgressEventArgs.OperationType.Other)
		{
						
		}

		public override string ToString(string format, IFormatProvider formatProvider)
		{
			string prog;
			// Ready replaces the percentage, for example "Read file : Ready" instead of "Read file
			// : 100 %".
			if (Status == OperationStatus.Ready)
			{
				prog = "Ready";
			}
			else
			{
				prog = (percent * 100).ToString(format, formatProvider) + " %";
			}
			return Operation.ToString() + " " + description + " : " + prog;
		}

	}
}
