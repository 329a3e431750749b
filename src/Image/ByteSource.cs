using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace ValleVik.Image {
	/// <summary>
	/// Source of bytes. Used commonly for bulk image data
	/// </summary>
	internal class ByteSource : IDisposable, IEnumerable<byte> {
		/// <summary>
		/// The actually bytes of the ByteSource, static or loaded
		/// </summary>
		private byte[] bytes;
		/// <summary>
		/// The FileStreamSegment used to load and write bytes
		/// </summary>
		private FileStreamSegment stream;
		/// <summary>
		/// How are the data types stored in the streams/bytes paramater
		/// </summary>
		private DataType dataType;
		/// <summary>
		/// The length of the bytes that the ByteSource has; 
		/// </summary>
		private int length;
		/// <summary>
		/// Whether this instance of ByteSource has been disposed.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Construct a ByteSource from a file path and possibility size
		/// </summary>
		/// <param name="n">File path</param>
        /// <param name="start">Start in file</param>
		/// <param name="l">Length in bytes</param>
		/// <param name="dt">DataType desciption</param>
		public ByteSource(string n, int start, int l, DataType dt) : this(l, dt) {
			SetFile(new FileInfo(n), start, dt);
		}
		/// <summary>
		/// Construct a ByteSource from an array of bytes
		/// </summary>
		/// <param name="b">Bytes array</param>
		/// <param name="dt">Types in the array</param>
		public ByteSource(byte[] b, DataType dt) : this(b.Length, dt) {
			// The caller's array is held by reference, and the length comes from b.Length.
			bytes = b;
		}
		/// <summary>
		/// Construct a ByteSource of a certain size
		/// </summary>
		/// <param name="l">Length of the ByteSource</param>
		/// <param name="dt">Types</param>
		public ByteSource(int l, DataType dt) {
			dataType = dt;
			length = l;
		}
		/// <summary>
		/// Set the source to a file
		/// </summary>
		/// <param name="f">File</param>
        /// <param name="pos">Byte position</param>
		/// <param name="dt">DataType</param>
		public void SetFile(FileInfo f, int pos, DataType dt) {
			dataType = dt;
			SetFile(f, pos);
		}
		/// <summary>
		/// Set the source to a file
		/// </summary>
		/// <param name="f">File</param>
        /// <param name="pos">Byte position</param>
		public void SetFile(FileInfo f, int pos) {
            stream = new FileStreamSegment(f, pos, ByteLength);
		}
		/// <summary>
		/// Length in bytes
		/// </summary>
		public int ByteLength {
			get {
				return length;
			}
		}
		/// <summary>
		/// Set the bytes to an empty array of bytes
		/// </summary>
		protected byte[] GetEmptyBytes() {
			bytes = new byte[ByteLength];
			return bytes;
		}
		/// <summary>
		/// Get the bytes from the source
		/// </summary>
		public virtual byte[] GetBytes() {
			// Load lazily. After Unload the bytes are read again from the file segment, or come
			// back as zeros of ByteLength when there is no file.
			if (bytes == null) {
				LoadBytes();
			}
			return bytes;
		}
		/// <summary>
		/// Load the bytes from the file
		/// </summary>
		public virtual void Load() {
			LoadBytes();
		}
		/// <summary>
		/// Close all streams
		/// </summary>
		public virtual void CloseAllStreams() {
			if (stream != null) {
				stream.CloseStreams();
			}
		}
		/// <summary>
		/// UnLoad the bytes from the file
		/// </summary>
		public virtual void Unload() {
			bytes = null;
		}
		/// <summary>
		/// Set the type of the bytes array
		/// </summary>
		public DataType DataType {
			get {
				return dataType;
			}
			set {
				dataType = value;
				// Dropping the loaded bytes makes the next GetBytes reload and convert them using
				// the new type. With no file set, this yields a zero-filled array instead.
				Unload();
			}
		}
		/// <summary>
		/// Write the current set bytes to the set stream
		/// </summary>
		/// <param name="unload">if the ByteSource should unload bytes after wrting to stream</param>
		public virtual void WriteToStream(bool unload) {
			if (bytes != null) {
				if (stream != null) {
					this.DataType.ByteOrder.ToMachineOrder(bytes, dataType.Encoding);
					stream.Write(bytes);
				}
				if (unload) {
					Unload();
				} else if (stream != null) {
					this.DataType.ByteOrder.ToMachineOrder(GetBytes(), dataType.Encoding);
				}
			}
		}
		
		public virtual void WriteToStream(Stream s, int position, bool unload) {
            // Swap the buffer in place into the data type's byte order just for the write, because
            // the copy held in memory is kept in machine order.
            this.DataType.ByteOrder.ToDataTypeOrder(GetBytes(), dataType.Encoding);
			s.Position = position;
			// Exactly ByteLength bytes are written, starting at the given position.
			s.Write(bytes,0, ByteLength);
			if (unload) {
				Unload();
			} else {
                // Swap back so that callers who keep the data still see machine order. After an
                // unload nothing needs restoring.
                this.DataType.ByteOrder.ToMachineOrder(GetBytes(), dataType.Encoding);
			}
		}
		/// <summary>
		/// Load bytes from the stream
		/// </summary>
		private void LoadBytes() {
			if (bytes == null) {
				GetEmptyBytes();
			}
			if (stream != null) {
				stream.Read(bytes);
                // Convert right after reading so that every loaded buffer is in machine order.
                this.DataType.ByteOrder.ToMachineOrder(bytes, dataType.Encoding);
			}
		}
		/// <summary>
		/// Disposes of the current ByteSource
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Actually disposes of the current ByteSource
		/// </summary>
		private void Dispose(bool disposeAll) {
			if (!disposed) {
				if (disposeAll) {
					// Mark the source as disposed first, so that any later Dispose call does
					// nothing.
					disposed = true;
					Unload();
					if (stream != null) {
						stream.Dispose();
					}
					stream = null;
				}
			}
		}
		#region IEnumerable<Byte> Members
		/// <summary>
		/// Gets an IEnumerator&lt;byte&gt; to enumerate bytes
		/// </summary>
		public IEnumerator<byte> GetEnumerator() {
			return ((IEnumerable<byte>) GetBytes()).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members
		/// <summary>
		/// Gets an IEnumerator&lt;byte&gt; to enumerate bytes
		/// </summary>

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion
	}
}
