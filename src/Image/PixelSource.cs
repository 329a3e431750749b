using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Image
{
	/// <summary>
	/// Allows for the multimatrix values to be accessed directly as bytes, or as native values.
	/// </summary>
	internal class PixelSource : ByteSource, IEnumerable
	{
		#region Variables

		/// <summary>
		/// The actual data array(s) of the scan.
		/// </summary>
		private Array pixelValues;
		/// <summary>
		/// A count of values, not bytes. The byte length is valueLength * BytesPerValue; for
		/// example, 1000 two-byte values take 2000 bytes.
		/// </summary>
		private int valueLength;

		/// <summary>
		/// Statistics are computed lazily on first access. UpdateStatistics clears this flag.
		/// </summary>
		private bool updateNeeded = true;
		
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PixelSource"/> class from a stream.
		/// </summary>
		/// <param name="n">The name of the stream.</param>
		/// <param name="start">The initial position in the stream.</param>
		/// <param name="length">The number of scalar components.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public PixelSource(string n, int start, int length, DataType dt) : base(n, start, length * dt.Encoding.BytesPerValue, dt)
		{
			this.valueLength = length;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PixelSource"/> class from a byte array.
		/// </summary>
		/// <param name="b">The native values of the scan.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public PixelSource(byte[] b, DataType dt) : base(b, dt)
		{
			// Integer division drops trailing bytes that do not form a whole value. For example, 5
			// bytes of 2-byte values give 2.
			this.valueLength = b.Length / dt.Encoding.BytesPerValue;
		}
				
		/// <summary>
		/// Initializes a new instance of the <see cref="PixelSource"/> class from given dimensions.
		/// </summary>
		/// <param name="n">The number of scalar components.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public PixelSource(int n, DataType dt) : base(n * dt.Encoding.BytesPerValue, dt)
		{
			this.valueLength = n;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PixelSource"/> class.
		/// </summary>
		/// <param name="t">The native values of the scan.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public PixelSource(Array t, DataType dt) : this(t.Length, dt)
		{
			// The given array is held as the native values, and its Length sets the value count.
			pixelValues = t;
		}
		
		#endregion

		#region Basic data

		/// <summary>
		/// Gets the number of scalar components.
		/// </summary>
		public virtual int ValueLength
		{
			get { return valueLength; }
		}

		#endregion

		#region Statistics
		
		private double min, max, sum;

		private void UpdateStatistics()
		{
			// May trigger the first read of the data through GetNativeValues.
			this.DataType.Encoding.ArrayStats(GetNativeValues(), out min, out max, out sum);
			updateNeeded = false;
		}
		
		/// <summary>
		/// Gets the minimum value.
		/// </summary>
		public virtual double Min
		{
			get
			{
				if (updateNeeded)
					UpdateStatistics();
				return min;
			}
		}

		/// <summary>
		/// Gets the maximum value.
		/// </summary>
		public virtual double Max
		{
			get
			{
				if (updateNeeded)
					UpdateStatistics();
				return max;
			}
		}

		/// <summary>
		/// Gets the sum of all of the values.
		/// </summary>
		public virtual double Sum
		{
			get
			{
				if (updateNeeded)
					UpdateStatistics();
				return sum;
			}
		}
		
		#endregion

		#region Native array

		/// <summary>
		/// Makes sure that the native array is created.
		/// </summary>
		/// <returns>The native array.</returns>
		protected virtual Array GetNativeArray()
		{
			// Creates the array without reading from the source. It is meant for callers that
			// overwrite every value.
			if (pixelValues == null)
				pixelValues = this.DataType.Encoding.CreateNativeArray(ValueLength);
			return pixelValues;
		}

		/// <summary>
		/// Obtains the values of the scan as an array of one of the following types: bytes, shorts, integers, or floats.
		/// </summary>
		/// <returns>The native values.</returns>
		/// <exception cref="EndOfStreamException">Data is not enough or is not of the correct type.</exception>
		public virtual Array GetNativeValues()
		{
			if (pixelValues == null)
			{
				pixelValues = this.DataType.Encoding.CreateNativeArray(ValueLength);
				// Reads only on first access. Later calls return the cached array until it is
				// saved or unloaded.
				Read(pixelValues, 0);
			}

			return pixelValues;
		}

		/// <summary>
		/// Wraps the data of native values so that it is read and returned as an array of native values.
		/// </summary>
		/// <param name="native">The native values of the scan.</param>
		public void SetNativeArray(Array native)
		{
			pixelValues = native;
			// Statistics must be computed before SaveNativeArray clears pixelValues. Otherwise the
			// next statistics access would read the data back from bytes.
			UpdateStatistics();
			SaveNativeArray();
		}

		/// <summary>
		/// Copies the native array to the byte data and removes pixelValues from memory.
		/// </summary>
		private void SaveNativeArray()
		{
			if (pixelValues != null)
			{
				byte[] b = GetEmptyBytes();
				// Copies b.Length bytes, so the native array must span at least that many bytes.
				Buffer.BlockCopy(pixelValues, 0, b, 0, b.Length);
				// After saving, the bytes hold the data. The next GetNativeValues rebuilds the
				// native array from them.
				pixelValues = null;
			}
		}

		/// <summary>
		/// Native values in memory hold the data, so the bytes are taken from them.
		/// </summary>
		public override byte[] GetBytes()
		{
			if (pixelValues != null)
				SaveNativeArray();
			return base.GetBytes();
		}

		/// <summary>
		/// Loads the data unless the native values are already in memory.
		/// </summary>
		public override void Load()
		{
			// Byte data is not needed while native values are in memory.
			if (pixelValues == null)
				base.Load();
		}
		
		/// <summary>
		/// Closes the connection to the file and removes data from the cache.
		/// </summary>
		public override void Unload()
		{
			pixelValues = null;
			base.Unload();
		}

		/// <summary>
		/// Reads data from this object to an array at a given offset in the destination.
		/// </summary>
		/// <param name="buffer">The destination array.</param>
		/// <param name="offset">The offset in the destination.</param>
		private void Read(Array buffer, int offset)
		{
			byte[] bytes = base.GetBytes();
			// The offset is counted in values and converted to bytes for BlockCopy.
			Buffer.BlockCopy(bytes, 0, buffer, offset * this.DataType.Encoding.BytesPerValue, base.ByteLength);
			UpdateStatistics();

			// The bytes are released once copied, so the data is held only as the native array.
			base.Unload();
		}
		
		#endregion

		#region Write To Stream

		/// <summary>
		/// Writes a byte scan to a named stream length.
		/// </summary>
		/// <param name="unload">If true, then file must be unloaded.</param>
		/// <exception cref="InvalidOperationException">Stream has not been set. A ByteSource name has not been set for writing.</exception>
		public override void WriteToStream(bool unload)
		{
			// Pending native values are copied into the bytes before the base class writes them.
			if (pixelValues != null)
				SaveNativeArray();
			
			base.WriteToStream(unload);
		}

		/// <summary>
		/// Writes a byte scan to a specified stream at the explicitly defined position and length.
		/// </summary>
		/// <param name="s">The stream to write to.</param>
		/// <param name="position">The initial position of the stream to write to.</param>
		/// <param name="unload">If true, then file must be unloaded.</param>
		public override void WriteToStream(Stream s, int position, bool unload)
		{
			if (pixelValues != null)
				SaveNativeArray();

			base.WriteToStream(s, position, unload);
		}
			
		#endregion

		#region Enumeration
		
		/// <summary>
		/// Gets all the values in the plane as native values that are converible i.e. that of type 'float','int', or 'byte'.
		/// </summary>
		protected IEnumerable<IConvertible> GetConvertibleEnumerator()
		{
			foreach (object f in GetNativeValues())
			{
				// Elements that are not IConvertible are yielded as null.
				yield return f as IConvertible;
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through all the pixel values in the dataset.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return GetNativeValues().GetEnumerator();
		}

		#endregion
	}
}
