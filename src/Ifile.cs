namespace ValleVik{
	/// <summary>
	/// defines functions for reading and writing a file, the file to read/write is denoted the properties.
	/// </summary>
	public interface Ifile{

		/// <summary>
		/// Reads the file named by the implementing object's properties.
		/// </summary>
		void ReadFile();
		void WriteFile();
	}
}
