using System;
using System.Collections.Generic;
using System.IO;
using ValleVik;
using ValleVik.Common;

namespace ValleVik.Image.RawFormat
{
	/// <summary>
	/// Header of a raw image with a data start offset and unit scaling.
	/// </summary>
	internal class RawImageHeader : GenericHeader
	{
		/// <summary>
		/// Identity scaling with factor 1 and offset 0, shared by all raw headers.
		/// </summary>
		static readonly Scaling scale = new Scaling(1d, 0d);

		private int dataStart;

		public RawImageHeader(Dimensions dims, DataType dt)
			: this(0, dims, dt) {}

		public RawImageHeader(int dataOffset, Dimensions dims, DataType dt)
		{
			// DataStart is the byte offset at which image data begins in the raw file.
			this.DataStart = dataOffset;
			this.Dimensions = dims;
			this.Datatype = dt;
		}

        /// <summary>
        /// The copy constructor leaves DataStart at zero.
        /// </summary>
        public RawImageHeader(ImageHeader h)
            : base(h)
        {}

        /// <summary>
        /// Reads the header text that GenericHeader.WriteHeader writes. DataStart is zero.
        /// </summary>
        public RawImageHeader(string headerFile)
            : base(new HeaderText(headerFile))
        {}

		public Scaling Scale { get { return scale; } }

		public int DataStart { get { return dataStart; } set { dataStart = value; } }

		/// <summary>
		/// The "field := value" lines of a header text, values in the current culture as written:
		/// numbers, a date, or else text. Other lines and unknown fields are skipped.
		/// </summary>
		private class HeaderText : IImageHeader
		{
			private Dictionary<HeaderValue.HeaderField, HeaderValue> values = new Dictionary<HeaderValue.HeaderField, HeaderValue>();

			public HeaderText(string path)
			{
				foreach (string line in File.ReadAllLines(path))
				{
					int i = line.IndexOf(":=");
					HeaderValue.HeaderField hf;
					if (i > 0 && Enum.TryParse(line.Substring(0, i).Trim(), out hf))
						values[hf] = Parse(line.Substring(i + 2).Trim());
				}
			}

			public HeaderValue this[HeaderValue.HeaderField hf]
			{
				get
				{
					HeaderValue v;
					return values.TryGetValue(hf, out v) ? v : HeaderValue.EmptyValue;
				}
			}

			private static HeaderValue Parse(string s)
			{
				if (s.Length == 0)
					return HeaderValue.EmptyValue;
				string[] w = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				double[] d = new double[w.Length];
				for (int i = 0; i < w.Length; i++)
				{
					if (!double.TryParse(w[i], out d[i]))
					{
						DateTime t;
						return DateTime.TryParse(s, out t) ? new HeaderValue(t) : new HeaderValue(s);
					}
				}
				return new HeaderValue(d);
			}
		}
	}
}
