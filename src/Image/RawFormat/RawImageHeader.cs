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

		public Scaling Scale { get { return scale; } }

		public int DataStart { get { return dataStart; } set { dataStart = value; } }
	}
}
