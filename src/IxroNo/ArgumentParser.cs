using System;
using System.Globalization;
using System.Collections.Generic;

namespace IxroNo
{
	/// <summary>
	/// Consumes arguments as they are found: each successful Get call removes the matched option
	/// and its values, so later calls and GetRemaining see only what is left.
	/// </summary>
	public class ArgumentParser
	{
		/// <summary>
		/// Short prefix for tokenized arguments (used to detect options)
		/// </summary>
		private const string ShortOptionPrefix = "-";

		/// <summary>
		/// Long prefix for tokenized arguments (used to detect long options)
		/// </summary>
		private const string LongOptionPrefix = "--";

		/// <summary>
		/// Separator element array.
		/// </summary>
		static readonly char[] Separators = new char[] { ' ', '\t' };

		/// <summary>
		/// List of unparsed argument strings
		/// </summary>
		IList<string> argStrings;

		/// <summary>
		/// Constructor takes in a list of strings to split or already split list of strings
		/// </summary>
		/// <param name="s">A string to split into distinct tokens, or already tokenized list of strings</param>
		public ArgumentParser(string s) : this(s.Split(Separators, StringSplitOptions.RemoveEmptyEntries)){}

		/// <summary>
		/// Copies the input so removals never touch the caller's sequence.
		/// </summary>
		public ArgumentParser(IEnumerable<string> s) {
			argStrings = new List<string>(s);
		}

		#region remove strings from the list

		/// <summary>
		/// removes single option from list of arguments; throws ArgumentOutOfRangeException when index is out of range
		/// </summary>
		/// <param name="i">index</param>
		private void RemoveOption(int i)
		{
			RemoveParameter(i, 1);
		}

		/// <summary>
		/// removes single option and all following parameters from list of arguments; throws
		/// ArgumentOutOfRangeException when index is out of range or there are no more parameters
		/// </summary>
		/// <param name="i">index</param>
		/// <param name="n">number of strings to remove</param>
		private void RemoveParameter(int i, int n)
		{
			// Always removes at index i, since each removal shifts the following items down; the
			// loop only counts n removals.
			for (int j = i; j < i + n; j++)
			{
				argStrings.RemoveAt(i);
			}
		}
		#endregion

		#region Parse string and numeric parameters

		/// <summary>
		/// Parses a string parameter
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		/// <param name="val">returned string, or empty string if not found</param>
		/// <returns>True if found</returns>
		public bool GetParameterString(string opt, out string val)
		{
			IList<string> result;
			// n = 1, so on success result holds exactly one value.
			bool success = GetParameterString(opt, 1, out result);
			if (success)
				val = result[0];
			else
				val = string.Empty;

			return success;
		}

		/// <summary>
		/// Parses and converts a string parameter to a floating point number
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		/// <param name="val">returned floating point number, or 0.0 if not found</param>
		/// <returns>True if found and parsed</returns>
		public bool GetParameterFloat(string opt, out float val)
		{
			IList<float> result;
			bool success = GetParameterFloat(opt, 1, out result);
			if (success)
				val = result[0];
			else
				val = 0.0f;
			return success;
		}

		/// <summary>
		/// Parses and converts a string parameter to an integer
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		/// <param name="val">returned int, or 0 if not found</param>
		/// <returns>True if found and parsed</returns>
		public bool GetParameterInt(string opt, out int val)
		{
			IList<int> result;
			bool success = GetParameterInt(opt, 1, out result);
			if (success)
				val = result[0];
			else
				val = 0;
			return success;
		}

		/// <summary>
		/// Parses a string parameter
		/// </summary>
		/// <param name="o">Option string, either single- or multichar depending on size</param>
		/// <param name="n">Number of parameters to get</param>
		/// <param name="val">Returned strings</param>
		/// <returns>True if found</returns>
		public bool GetParameterString(string o, int n, out IList<string> val) {
			string opt = MakeOptionString(o);
			val = new List<string>();

			// The bound Count - n makes sure n values follow the option; an option that is the
			// last token (or lacks enough values) is not matched and stays in the list.
			for (int i = 0; i < argStrings.Count - n; i++) {
				string arg = argStrings[i];

				// Matching ignores case, so "-A" and "-a" are the same option.
				if (arg.Equals(opt, StringComparison.InvariantCultureIgnoreCase)){
					int index = i;
					i++;
					for (int j = 0; j < n; j++)
						val.Add(argStrings[i++]);

					// Removes the option plus its n values in one go.
					RemoveParameter(index, n+1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses and converts a string parameter to a floating point number
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		/// <param name="n">Number of parameters to get</param>
		/// <param name="val">Returned floating point numbers</param>
		/// <returns>True if found and parsed</returns>
		public bool GetParameterFloat(string opt, int n, out IList<float> val)
		{
			val = new List<float>();
			IList<string> sVal;

			bool success = GetParameterString(opt, n, out sVal);

			if (success)
			{
				foreach (string s in sVal)
				{
					float f;
					// Invariant culture, so "1.5" parses the same on every machine locale.
					success = float.TryParse(s, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out f);

					// One bad value fails the whole call, but the tokens were already removed from
					// the list.
					if (success) val.Add(f);
					else return false;
				}
			}
			return success;
		}

		/// <summary>
		/// Parses and converts a string parameter to an integer
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		/// <param name="n">Number of parameters to get</param>
		/// <param name="val">Returned integers</param>
		/// <returns>True if found and parsed</returns>
		public bool GetParameterInt(string opt, int n, out IList<int> val)
		{
			val = new List<int>();
			IList<string> sVal;

			bool success = GetParameterString(opt, n, out sVal);
			
			if (success)
			{
				foreach (string s in sVal)
				{
					int i;
					success = int.TryParse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i);

					if (success) val.Add(i);
					else return false;
				}
			}
			return success;
		}

		/// <summary>
		/// Parses and converts two string parameters to two integers
		/// </summary>
		/// <param name="opt">Option string, either single- or multichar depending on size</param>
		public bool GetParameterInt(string opt, out int a, out int b) {
			a = 0;
			b = 0;
			IList<string> sVal;
			bool success = GetParameterString(opt, 2, out sVal);

			// Count is always 2 after success, so the check is redundant but harmless; a failed
			// parse leaves a or b partly set while returning false.
			return (success && sVal.Count == 2 &&
				int.TryParse(sVal[0], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out a) &&
				int.TryParse(sVal[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out b));
		}

		/// <summary>
		/// Parses for single option parameter
		/// </summary>
		/// <param name="s">Option string, either single- or multichar depending on size</param>
		/// <returns>True if found</returns>
		public bool GetOption(string s) {
			string opt = MakeOptionString(s);
			int i = 0;
			// Removing inside foreach is fine only because the method returns at once afterwards.
			foreach (string arg in argStrings){
				if (arg.Equals(opt, StringComparison.InvariantCultureIgnoreCase)){
					RemoveOption(i);
					return true;
				}
				i++;
			}
			return false;
		}

		private static string MakeOptionString(string opt)
		{
			// Single-character names get "-", longer ones "--": "v" becomes "-v", "verbose"
			// becomes "--verbose".
			return (opt.Length > 1 ? LongOptionPrefix : ShortOptionPrefix) + opt;
		}

		/// <summary>
		/// Get strings not parsed as parameters
		/// </summary>
		/// <returns>Strings that have not been recognized as arguments or parameters</returns>
		public IList<string> GetRemaining() {
			// Returns a copy and empties the list, so a second call returns nothing.
			IList<string> rem = new List<string>(argStrings);
			argStrings.Clear();
			return rem;
		}
		#endregion 
	}
}
