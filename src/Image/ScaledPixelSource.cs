using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ValleVik.Common;

namespace ValleVik.Image
{
	/// <summary>
	/// Allows for the multimatrix values to be accessed directly as bytes, or as scaled values.
	/// </summary>
	internal class ScaledPixelSource : PixelSource, IEnumerable<float>
	{
		#region Variables

		/// <summary>
		/// The identity scaling: slope 1, intercept 0.
		/// </summary>
		Scaling scale = new Scaling(1, 0);
		
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ScaledPixelSource"/> class from a stream.
		/// </summary>
		/// <param name="n">The name of the stream.</param>
		/// <param name="start">The initial position in the stream.</param>
		/// <param name="length">The number of scalar components.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public ScaledPixelSource(string n, int start, int length, DataType dt) : base(n, start, length, dt)
		{ }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ScaledPixelSource"/> class from a byte array.
		/// </summary>
		/// <param name="b">The native values of the scan.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public ScaledPixelSource(byte[] b, DataType dt) : base(b, dt)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScaledPixelSource"/> class.
		/// </summary>
		/// <param name="t">The scaled values of the scan.</param>
		/// <param name="s">The base data used to transform all pixel values.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public ScaledPixelSource(float[] t, Scaling s, DataType dt) : base(t.Length, dt)
		{
			scale = s;
			SaveScaledValues(t, 0);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScaledPixelSource"/> class.
		/// </summary>
		/// <param name="t">The native values of the scan.</param>
		/// <param name="s">The base data used to transform all pixel values.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public ScaledPixelSource(Array t, Scaling s, DataType dt) : base(t, dt)
		{
			scale = s;
		}
				
		/// <summary>
		/// Initializes a new instance of the <see cref="ScaledPixelSource"/> class from given dimensions.
		/// </summary>
		/// <param name="n">The number of scalar components.</param>
		/// <param name="dt">The DataType of the arrays.</param>
		public ScaledPixelSource(int n, DataType dt) : base(n, dt)
		{ }
		
		#endregion
		
		/// <summary>
		/// Multiplies the pixel values of the scan by a constant.
		/// </summary>
		/// <param name="c">The constant to multiply the slope and intercept values of the scaling object by.</param>
		public void Multiply(double c)
		{
			// Scaling both terms multiplies every scaled value by c while the native data stays as
			// it is. For example, slope 2 and intercept 1 with c = 3 give 6x + 3.
			scale.Slope *= c;
			scale.Intercept *= c;
		}

		#region Basic data
		
		/// <summary>
		/// Gets or sets the base scaling parameters for the pixel values.
		/// </summary>
		public Scaling Scaling
		{
			get { return scale; }
			set { scale = value; }
		}
		
		#endregion

		#region Statistics

		/// <summary>
		/// Gets the minimum value.
		/// </summary>
		public override double Min
		{
			get { return Scaling.Slope < 0 ? Scaling.Scale(base.Max) : Scaling.Scale(base.Min); }
		}

		/// <summary>
		/// Gets the maximum value.
		/// </summary>
		public override double Max
		{
			get { return Scaling.Slope < 0 ? Scaling.Scale(base.Min) : Scaling.Scale(base.Max); }
		}

		/// <summary>
		/// Gets the sum of all of the values.
		/// </summary>
		public override double Sum
		{
			// The sum of slope * x + intercept over n values is slope * sum + intercept * n. For
			// example, slope 2, intercept 1, 3 values and a native sum of 6 give 15.
			get { return Scaling.Slope * base.Sum + Scaling.Intercept * ValueLength; }
		}
		
		#endregion
		
		#region Scaled values

		/// <summary>
		/// Obtains the values of the scan as an array of scaled floats.
		/// </summary>
		/// <param name="scaledValues">An array to store the values in.</param>
		/// <param name="index">The position in the array to start putting values.</param>
		/// <param name="position">The position in the array to get the values from.</param>
		/// <param name="count">The count of array items to read.</param>
		public void GetScaledValues(float[] scaledValues, int index, int position, int count)
		{
			// Converts count native values starting at position to floats, then scales them in the
			// caller's buffer.
			DataType.Encoding.CopyToType(GetNativeValues(), position, scaledValues, index, count, DataEncoding.Float32Bits);
			Scale(scaledValues, index, count, Scaling);
		}

		/// <summary>
		/// Obtains the values of the scan as an array of scaled floats.
		/// </summary>
		/// <param name="scaledValues">An array to store the values in.</param>
		/// <param name="index">The position in the array to start putting values.</param>
		public void GetScaledValues(float[] scaledValues, int index)
		{
			GetScaledValues(scaledValues, index, 0, ValueLength);
		}

		/// <summary>
		/// Gets the value at a certain position scaled with the base scaling parameters.
		/// </summary>
		/// <param name="index">The index of the array element to read.</param>
		/// <returns>The scaled value.</returns>
		public double GetScaledValue(int index)
		{
			return DataType.Encoding.Scale(GetNativeValues(), index, Scaling);
		}

		/// <summary>
		/// Wraps the data of native values so that it is read and returned as an array of native values.
		/// </summary>
		/// <param name="unscaled">The native values of the scan.</param>
		/// <param name="index">The initial position in the native array.</param>
		public void SaveNativeValues(Array unscaled, int index)
		{
			Array nativeArray = GetNativeArray();
			// Copies ValueLength elements starting at index. Array.Copy throws if the source is
			// too short or the element types are incompatible.
			Array.Copy(unscaled, index, nativeArray, 0, ValueLength);
			SetNativeArray(nativeArray);				
		}

		/// <summary>
		/// Wraps the data of scaled values so that it is read and returned as an array of native values.
		/// </summary>
		/// <param name="scaledValues">The scaled values of the pixel data.</param>
		/// <param name="index">The initial position in the scaled values array.</param>
		public void SaveScaledValues(float[] scaledValues, int index)
		{
			// Unscales a copy, so the caller's array keeps its values.
			float[] copy = new float[ValueLength];
			Array.Copy(scaledValues, index, copy, 0, ValueLength);
			Unscale(copy, 0, ValueLength, Scaling);
			Array nativeArray = GetNativeArray();
			DataType.Encoding.CopyToNative(copy, 0, nativeArray, 0, ValueLength);
			SetNativeArray(nativeArray);
		}
		
		/// <summary>
		/// Scales the array of values based on a linear Scaling object.
		/// </summary>
		/// <param name="f">The pixel values of the scan.</param>
		/// <param name="offset">The position in the given array.</param>
		/// <param name="count">The number of elemts to scale.</param>
		/// <param name="s">The scaling structure.</param>
		private static void Scale(float[] f, int offset, int count, Scaling s)
		{
			// Identity scaling leaves the values untouched.
			if (s.Slope != 1 || s.Intercept != 0)
			{
				int max = offset + count;
				// Will treat as constant
				if (s.Slope == 0)
				{
					// A zero slope sets every value to the intercept, whatever the input.
					for (; offset < max; offset++)
					{
						f[offset] = (float)s.Intercept;
					}
					return;
				}
				else if (s.Slope == 1)
				{
					// A unit slope only shifts each value by the intercept.
					for (; offset < max; offset++)
					{
						f[offset] += (float)s.Intercept;
					}
					return;
				}
				else if (s.Intercept == 0)
				{
					for (; offset < max; offset++)
					{
						f[offset] *= (float)s.Slope;
					}
					return;
				}

				// General case for any other slope and non-zero intercept.
				while (offset < max)
				{
					f[offset] = (float)s.Scale(f[offset]);
					offset++;
				}
			}
		}
		
		/// <summary>
		/// Unscales the array of values based on a linear Scaling object.
		/// </summary>
		/// <param name="scaledValues">The pixel values of the scan.</param>
		/// <param name="offset">The position in the given array.</param>
		/// <param name="count">The number of elemts to unscale.</param>
		/// <param name="s">The scaling structure.</param>
		private static void Unscale(float[] scaledValues, int offset, int count, Scaling s)
		{
			if (s.Slope != 1 || s.Intercept != 0)
			{
				int max = offset + count;
				// Will treat as constant
				if (s.Slope == 0)
				{
					for (; offset < max; offset++)
					{
						scaledValues[offset] = (float)s.Intercept;
					}
					return;
				}
				else if (s.Slope == 1)
				{
					// Inverse of the unit-slope shift. With intercept 5, a value of 12 becomes 7.
					for (; offset < max; offset++)
					{
						scaledValues[offset] -= (float)s.Intercept;
					}
					return;
				}
				
				// Unlike Scale, there is no separate zero-intercept shortcut here.
				while (offset < max)
				{
					scaledValues[offset] = (float)s.Unscale(scaledValues[offset]);
					offset++;
				}
			}
		}
		
		/// <summary>
		/// Obtains an array of native pixel values without using the scaling parameters.
		/// </summary>
		/// <param name="b">The destination array.</param>
		/// <param name="offset">The position in the given array.</param>
		/// <param name="dt">The destination datatype to use.</param>
		/// <exception cref="ArgumentException">Array type is not adequate for storing the data values.</exception>
		/// <exception cref="EndOfStreamException">Not enough values to fill the given array.</exception>
		public void ReadUnscaled(Array b, int offset, DataEncoding dt)
		{			
			// Copies all ValueLength values into b starting at offset, with no scaling.
			DataType.Encoding.CopyToType(GetNativeValues(), 0, b, offset, ValueLength, dt);
		}

		/// <summary>
		/// Obtains an array of scaled floating point values.
		/// </summary>
		/// <param name="b">The array to store the scaled values in.</param>
		/// <param name="offset">The initial position in the given array.</param>
		/// <param name="position">The initial position to read.</param>
		/// <param name="count">The number of elements to read.</param>
		public void ReadScaled(float[] b, int offset, int position, int count)
		{
			DataType.Encoding.CopyToType(GetNativeValues(), position, b, offset, count, DataEncoding.Float32Bits);
			Scale(b, offset, count, Scaling);
		}

		/// <summary>
		/// Obtains an array of scaled floating point values.
		/// </summary>
		/// <param name="b">The array to store the scaled values in.</param>
		/// <param name="offset">The initial position in the given array.</param>
		public void ReadScaled(float[] b, int offset)
		{
			ReadScaled(b, offset, 0, ValueLength);
		}
		
		#endregion

		#region Enumeration

		/// <summary>
		/// Gets all the values in the plane as a float.
		/// </summary>
		public IEnumerable<float> GetPlaneValues()
		{
			for (int i = 0; i < ValueLength; i++)
			{
				// Called per element. After the first read it returns the cached array.
				yield return (float)DataType.Encoding.Scale(GetNativeValues(), i, Scaling);
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through all the pixel values in the dataset.
		/// </summary>
		public new IEnumerator<float> GetEnumerator()
		{
			// Hides rather than overrides. foreach on a ScaledPixelSource variable yields scaled
			// floats, while a PixelSource reference enumerates unscaled native values.
			return GetPlaneValues().GetEnumerator();
		}

		#endregion
	}
}
