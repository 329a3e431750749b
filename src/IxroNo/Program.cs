using System;
using System.Collections.Generic;

namespace IxroNo
{
	/// <summary>
	/// The start of ixrono: the first word that is not an option is the command, the rest are files.
	/// </summary>
	public static class Program
	{
		const string Usage = "usage: ixrono <command> [options] <files>";

		public static int Main(string[] args)
		{
			ArgumentParser parser = new ArgumentParser(args);
			IList<string> rest = parser.GetRemaining();
			string command = rest.Count > 0 ? rest[0] : null;
			switch (command)
			{
				default:
					Console.Error.WriteLine(Usage);
					return 1;
			}
		}
	}
}
