using System;
using System.IO;

namespace ValleVik.Image {
	/// <summary>
	/// Class to safely lock and unlock file streams in a wrapper object.
	/// </summary>
	internal class FileStreamSegment: IDisposable {
		/// <summary>
		/// Create a file stream segment object for a file.
		/// </summary>
		/// <param name="fn">File name.</param>
		/// <param name="s">Start of segment.</param>
		/// <param name="l">Length of segment.</param>
		public FileStreamSegment(string fn, int s, int l): this(new FileInfo(fn), s, l) {
		}

		/// <summary>
		/// Create a file stream segment object for a file.
		/// </summary>
		/// <param name="fn">File info for file.</param>
		/// <param name="s">Start of segment.</param>
		/// <param name="l">Length of segment.</param>
		public FileStreamSegment(FileInfo fn, int s, int l) {
			file = fn;
			start = s;
			length = l;
			checked {
				// The count is shared by all segments; checked makes an overflow past
				// uint.MaxValue throw.
				totalSegments += 1;
			}
		}

		/// <summary>
		/// File info object for the underlying file.
		/// </summary>
		public FileInfo UnderlyingFile {
			get {
				return file;
			}
		}

		/// <summary>
		/// Size of the segment.
		/// </summary>
		public Int32 Length {
			get {
				return length;
			}
		}

		/// <summary>
		/// Indicate whether a file is in a specified mode. The state of its
		/// reading and writing.
		/// </summary>
		/// <param name="m">FileMode mode</param>
		/// <param name="a">FileAccess access</param>
		/// <returns>true if mode and access are the same.</returns>
		private bool Mode(FileMode m, FileAccess a) {
			// Reuse needs every bit of the requested mode and access to be set in those the shared
			// stream was opened with.
			return ((mode & m) == m && (access & a) == a);
		}

		/// <summary>
		/// Open a file with a given mode and access and point at the
		/// correct byte position.
		/// </summary>
		/// <param name="m">FileMode mode.</param>
		/// <param name="a">FileAccess access.</param>
		private void Open(FileMode m, FileAccess a) {
			if (IsOpen) {
				// The stream is static and shared by all segments, so it is reopened when another
				// file or a different mode or access is requested.
				if (currentStream.Name != file.FullName ||
				  !Mode(m, a)) {
					CloseStreams();
				}
			}
			if (IsClosed) {
				currentStream = new FileStream(file.FullName, m, a);
				mode = m;
				access = a;
			}
			// The shared stream may have been moved by another segment, so the position is reset
			// to this segment's start on every call.
			currentStream.Position = start;
		}

		/// <summary>
		/// Indicate if a stream is open.
		/// </summary>
		private bool IsOpen {
			get {
				return (currentStream != null);
			}
		}

		/// <summary>
		/// Indicate if a stream is closed.
		/// </summary>
		private bool IsClosed {
			get {
				return (currentStream == null);
			}
		}

		/// <summary>
		/// Close file streams.
		/// </summary>
		public void CloseStreams() {
			if (IsOpen) {
				currentStream.Close();
				// Null marks the stream closed, so the next Open creates a new one.
				currentStream = null;
			}
		}

		/// <summary>
		/// Read length bytes from the start position of the stream.
		/// </summary>
		/// <param name="bytes">Byte array to fill.</param>
		public void Read(byte[] bytes) {
			Open(FileMode.Open, FileAccess.Read);
			// The buffer must hold at least length bytes.
			currentStream.Read(bytes, 0, length);
		}

		/// <summary>
		/// Write bytes in begining at the start position of the stream.
		/// </summary>
		/// <param name="bytes">Byte array to write.</param>
		public void Write(byte[] bytes) {
			Open(FileMode.OpenOrCreate, FileAccess.Write);
			// The whole array is written, whatever the segment length.
			currentStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Current shared file stream.
		/// </summary>
		private static FileStream currentStream = null;

		/// <summary>
		/// The FileMode that the file is open with.
		/// </summary>
		private static FileMode mode;

		/// <summary>
		/// The FileAccess that the file is open with.
		/// </summary>
		private static FileAccess access;

		/// <summary>
		/// Total number of dependant segments.
		/// </summary>
		private static uint totalSegments = 0;

		/// <summary>
		/// Start position of the segment.
		/// </summary>
		private int start;

		/// <summary>
		/// Length of the segment.
		/// </summary>
		private int length;

		/// <summary>
		/// File that the segment is for.
		/// </summary>
		private FileInfo file;

		/// <summary>
		/// Variable to detect redundant calls.
		/// </summary>
		private bool disposed;

		#region IDisposable Members
		/// <summary>
		/// Implement IDisposable. Call IDisposable and remove from finalization
		/// queue.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The bulk of the cleanup code.
		/// </summary>
		/// <param name="disposing">Indicates if this is called manually or from the
		/// Finalize method.</param>
		private void Dispose(bool disposing) {
			if (!disposed) {
				checked {
					// An underflow below zero throws instead of wrapping.
					totalSegments -= 1;
				}
				// if disposing
				if (disposing) {
					// Close the shared stream after the last segment
					if (totalSegments == 0) {
						// Only an explicit Dispose closes the shared stream.
						CloseStreams();
					}
				}
				// Setting this makes later calls skip the decrement, so one segment is counted
				// once.
				disposed = true;
			}
		}
		#endregion
	}
}
