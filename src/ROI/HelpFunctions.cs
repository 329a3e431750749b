using System;
using System.Globalization;
using System.IO;

namespace ValleVik
{
	/// <summary>
	/// Text helpers for reading the ROI file formats.
	/// </summary>
	public static class HelpFunctions
	{
		/// <summary>
		/// Returns the rest of the first line of text that starts with key, trimmed, or "" when
		/// no line does. The text is left as it is.
		/// </summary>
		public static string GetParameterFromText(string key, ref string text)
		{
			StringReader reader = new StringReader(text);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.TrimStart().StartsWith(key, StringComparison.Ordinal)) return GetParameterFromText(key, line);
			}
			return "";
		}

		/// <summary>
		/// Returns the rest of line after key, trimmed, or "" when line is null or does not start
		/// with key.
		/// </summary>
		public static string GetParameterFromText(string key, string line)
		{
			if (line == null || !line.TrimStart().StartsWith(key, StringComparison.Ordinal)) return "";
			return line.TrimStart().Substring(key.Length).Trim();
		}

		/// <summary>
		/// Returns the next line that is not blank, trimmed, or null at the end.
		/// </summary>
		public static string ReadNextLine(ref StringReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Trim().Length > 0) return line.Trim();
			}
			return null;
		}

		/// <summary>
		/// Reads a number written in the invariant culture; a trailing ',' is dropped.
		/// </summary>
		public static double StrToDouble(string str)
		{
			return Convert.ToDouble(str.TrimEnd(new char[] { ',' }), CultureInfo.InvariantCulture);
		}
	}
}
