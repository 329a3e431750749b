using System;

namespace ValleVik
{
	/// <summary>
	/// The version of this library, as written into the files it makes.
	/// </summary>
	public static class Version
	{
		public static readonly string LibraryVersion = "ValleVik " + typeof(Version).Assembly.GetName().Version;
	}
}
