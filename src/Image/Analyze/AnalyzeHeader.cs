/*
 * Reads, edits and writes the header of an Analyze image through a byte block, where each property
 * reads or writes one field at a fixed byte offset in that block. AnalyzeHeaderBlock loads the
 * bytes from a file and settles their byte order by checking that the short at offset 40 lies in 0
 * to 7, swapping the order once if it does not. AnalyzeHeader maps the raw fields onto the generic
 * ImageHeader view: voxel size from PixDim, dimensions from Dim, data type through two switch
 * tables, and study description from Descrip. Frame times and data unit are kept in fields beside
 * the block, so Write sends out only what the block holds.
 */
using System;
using ValleVik.Common;

namespace ValleVik.Image.Analyze {
    /// <summary>
    /// Byte buffer for the header; every typed access goes through the base HeaderBlock getters and
    /// setters at explicit offsets.
    /// </summary>
    internal class AnalyzeHeaderBlock : HeaderBlock {
        public AnalyzeHeaderBlock(int headerSize) : base(headerSize) { }

        public AnalyzeHeaderBlock(byte[] bytes) : base(bytes) { }

        /// <summary>
        /// The short at offset 40, read by AnalyzeHeader as Dim[0], holds a dimension count, so it
        /// must lie in 0 to 7. For example, a big-endian file with 4 dimensions reads as 1024 in
        /// little-endian order, fails the check and triggers one swap.
        /// </summary>
        public AnalyzeHeaderBlock(System.IO.FileInfo f, int headerSize) : base(f, 0, headerSize) {
            short sessionError = GetShort(40);
            if (sessionError < 0 || sessionError > 7)
                ChangeByteOrder();
            sessionError = GetShort(40);
            // If both byte orders give a count outside 0 to 7, the bytes are not treated as an
            // Analyze header and reading stops.
            if (sessionError < 0 || sessionError > 7)
                throw new JALTETORException("File encoding not recognized");
        }
    }



    internal abstract class AnalyzeHeader : ImageHeader {
        /// <summary>
        /// Init writes this value into the size field at offset 0, whatever headerSize the block
        /// was built with.
        /// </summary>
        public const int HeaderSize = 348;
        /// <summary>
        /// Data types supported by the analyze format
        /// </summary>
        public enum AnalyzeDataType : short {
            /// <summary>
            /// Paired names share one code, so either name reads and writes the same short at
            /// offset 70. Codes of 256 and above are used only through the conversion tables below.
            /// </summary>
            NONE = 0,
            UNKNOWN = NONE,
            BINARY = 1,

            UNSIGNED_CHAR = 2,
            UINT8 = UNSIGNED_CHAR,

            SIGNED_SHORT = 4,
            INT16 = SIGNED_SHORT,

            SIGNED_INT = 8,
            INT32 = SIGNED_INT,

            FLOAT = 16,
            FLOAT32 = FLOAT,

            COMPLEX = 32,
            COMPLEX64 = COMPLEX,

            DOUBLE = 64,
            FLOAT64 = DOUBLE,

            RGB = 128,
            RGB24 = RGB,

            ALL = 255,
            INT8 = 256,
            UINT16 = 512,
            UINT32 = 768,
            INT64 = 1024,
            UINT64 = 1280,
            FLOAT128 = 1536,
            COMPLEX128 = 1792,
            COMPLEX256 = 2048,
            RGBA32 = 2304
        }

        /// <summary>
        /// Kept in memory only; no offset in the header block stores frame times.
        /// </summary>
        private IStartEndTimeSeries frameTimes;

        protected AnalyzeHeaderBlock headerBytes;

        /// <summary>
        /// Like frameTimes, this lives outside the header bytes, so it is not written out by Write.
        /// </summary>
        private DataUnit unit = DataUnit.Unknown;

        #region Constructor / Init
        protected AnalyzeHeader(int headerSize) {
            headerBytes = new AnalyzeHeaderBlock(headerSize);
            Init();
        }

        /// <summary>
        /// A header read keeps its own values, so that the format checks see the size and magic
        /// in the file.
        /// </summary>
        protected AnalyzeHeader(System.IO.FileInfo f, int headerSize) {
            // Init is not called here, so the fixed defaults never overwrite values read from the
            // file.
            headerBytes = new AnalyzeHeaderBlock(f, headerSize);
        }

        protected AnalyzeHeader(ImageHeader h, int headerSize)
            : this(headerSize) {
            // The chained constructor already ran Init; running it again after the copy puts back
            // the size field, Extents and Regular if copied values changed them.
            CopyHeaderValues(h);
            Init();
        }

        protected virtual void Init() {
            SizeOfHeader = HeaderSize;
            // Fixed values written to every new header, whatever was copied before.
            Extents = 16384;
            Regular = (byte)'r';
        }

        public void Write(System.IO.Stream s) {
            // Writes only the raw header block; frameTimes and unit are not part of it.
            headerBytes.Write(s, 0);
        }

        #endregion

        /// <summary>
        /// Byte order of the block, which the file constructor may have swapped; AnalyzeToDataType
        /// passes it on so the voxel data is read in the same order.
        /// </summary>
        protected ByteOrder ByteOrder { get { return headerBytes.ByteOrder; } }

        #region AnalyzeHeader attributes
        public int SizeOfHeader {
            get {
                // Offset 0 holds the header size as a 4-byte int.
                return headerBytes.GetInt(0);
            }
            set {
                headerBytes.SetInt(0, value);
            }
        }
        public string DataTypeDescription {
            get {
                return headerBytes.GetAsciiString(4, 10);
            }
            set {
                headerBytes.SetAsciiString(4, 10, value);
            }
        }
        public string DbName {
            get {
                return headerBytes.GetAsciiString(14, 18);
            }
            set {
                headerBytes.SetAsciiString(14, 18, value);
            }
        }
        public int Extents {
            get {
                return headerBytes.GetInt(32);
            }
            set {
                headerBytes.SetInt(32, value);
            }
        }
        public short SessionError {
            get {
                return headerBytes.GetShort(36);
            }
            set {
                headerBytes.SetShort(36, value);
            }
        }
        public byte Regular {
            get {
                return headerBytes.GetByte(38);
            }
            set {
                headerBytes.SetByte(38, value);
            }
        }
        public short[] Dim {
            get {
                // Eight shorts (16 bytes) from offset 40: index 0 is the number of dimensions and
                // indexes 1 to 7 are the sizes.
                return headerBytes.GetArray<short>(40, 8, 16);
            }
            set {
                headerBytes.SetArray(value, 40, 16);
            }
        }

        public AnalyzeDataType DataType {
            get {
                // Cast without a range check; an unlisted code comes back as an unnamed enum
                // value, and AnalyzeToDataType throws on it.
                return (AnalyzeDataType)headerBytes.GetShort(70);
            }
            set {
                headerBytes.SetShort(70, (short)value);
            }
        }
        public short BitPix {
            get {
                return headerBytes.GetShort(72);
            }
            set {
                headerBytes.SetShort(72, value);
            }
        }
        public float[] PixDim {
            get {
                // Eight floats (32 bytes) from offset 76; VoxelSize uses indexes 1 to 3 as the X,
                // Y and Z spacing.
                return headerBytes.GetArray<float>(76, 8, 32);
            }
            set {
                headerBytes.SetArray(value, 76, 32);
            }
        }
        public float VoxOffset {
            get {
                return headerBytes.GetFloat(108);
            }
            set {
                headerBytes.SetFloat(108, value);
            }
        }
        public float SclSlope {
            get {
                return headerBytes.GetFloat(112);
            }
            set {
                headerBytes.SetFloat(112, value);
            }
        }
        public float SclInter {
            get {
                return headerBytes.GetFloat(116);
            }
            set {
                headerBytes.SetFloat(116, value);
            }
        }
        public float CalMax {
            get {
                return headerBytes.GetFloat(124);
            }
            set {
                headerBytes.SetFloat(124, value);
            }
        }
        public float CalMin {
            get {
                return headerBytes.GetFloat(128);
            }
            set {
                headerBytes.SetFloat(128, value);
            }
        }
        public int GlMax {
            get {
                return headerBytes.GetInt(140);
            }
            set {
                headerBytes.SetInt(140, value);
            }
        }
        public int GlMin {
            get {
                return headerBytes.GetInt(144);
            }
            set {
                headerBytes.SetInt(144, value);
            }
        }
        public string Descrip {
            get {
                return headerBytes.GetAsciiString(148, 80);
            }
            set {
                headerBytes.SetAsciiString(148, 80, value);
            }
        }
        public string AuxFile {
            get {
                return headerBytes.GetAsciiString(228, 24);
            }
            set {
                headerBytes.SetAsciiString(228, 24, value);
            }
        }
        #endregion

        #region ImageHeader properties
        public override IStartEndTimeSeries FrameTimes {
            get {
                // With no frame times set on this header, the base class value is returned.
                if (frameTimes == null)
                    return base.FrameTimes;
                return frameTimes;
            }
            set { frameTimes = value; }
        }

        public override Voxel VoxelSize {
            get {
                // PixDim index 0 is skipped because Dim and PixDim line up index by index, with
                // index 0 of Dim holding the count.
                return new Voxel(PixDim[1], PixDim[2], PixDim[3]);
            }
            set {
                // Changes reach the header only through the PixDim setter, so the array is read,
                // edited at indexes 1 to 3 and written back whole; the other indexes keep their
                // values.
                float[] a = PixDim;
                a[1] = (float)value.SizeX;
                a[2] = (float)value.SizeY;
                a[3] = (float)value.SizeZ;
                PixDim = a;
            }
        }

        public override string StudyDescription {
            get {
                return Descrip;
            }
            set {
                Descrip = value;
            }
        }

        public override DataType Datatype {
            // Conversion runs on each access, so an unsupported code in the file throws only when
            // Datatype is read.
            get { return AnalyzeToDataType(DataType); }
            // Only the encoding is stored; the byte order of value is not written, since the
            // header keeps the block's own order.
            set { DataType = DataTypeToAnalyze(value.Encoding); }
        }

        public override Dimensions Dimensions {
            get {
                short[] d = Dim;
                // Dim[0] sets how many sizes are returned: with Dim = {3, 128, 128, 63, 1, ...}
                // the result is [128, 128, 63].
                int[] dim = new int[d[0]];
                Array.Copy(d, 1, dim, 0, dim.Length);
                return new Dimensions(dim);
            }
            set {
                short[] d = new short[8];
                // The count stored in Dim[0] is capped at 7, the most the eight-short array can
                // describe after its count slot.
                int numD = value.HighestDimensionSet < 7 ? value.HighestDimensionSet : 7;

                // All seven size slots are filled from value whatever numD is, so slots past the
                // count hold whatever value reports for them.
                for (int i = 1; i < d.Length; i++)
                    d[i] = (short)value[i - 1];
                d[0] = (short)numD;
                Dim = d;
            }
        }

        public override AcquisitionType AcquisitionType {
            get {
                // The acquisition is taken as dynamic as soon as one frame has a positive
                // duration; otherwise it is static.
                foreach (double d in ((ISeries)FrameTimes.Durations).GetValues())
                    if (d > 0)
                        return AcquisitionType.Dynamic;
                return AcquisitionType.Static;
            }
            // Empty setter: the type is always derived from FrameTimes, so assigning it has no
            // effect.
            set {
            }
        }

        public override DataUnit Dataunit {
            get {
                return unit;
            }
            set {
                unit = value;
            }
        }

        #endregion

        #region type conversions
        /// <summary>
        /// Writing direction: Int16 and UInt8 map to the classic codes 4 and 2, while Int8, UInt16,
        /// UInt32, Int64 and UInt64 use the extended codes from 256 upward.
        /// </summary>
        private static AnalyzeDataType DataTypeToAnalyze(DataEncoding e) {
            switch ((DataEncoding.SupportedTypes)e) {
                // Any encoding not listed here reaches the default and throws.
                case DataEncoding.SupportedTypes.Int8Bits:
                    return AnalyzeDataType.INT8;

                case DataEncoding.SupportedTypes.Int16Bits:
                    return AnalyzeDataType.SIGNED_SHORT;

                case DataEncoding.SupportedTypes.Int32Bits:
                    return AnalyzeDataType.SIGNED_INT;

                case DataEncoding.SupportedTypes.Int64Bits:
                    return AnalyzeDataType.INT64;

                case DataEncoding.SupportedTypes.UInt8Bits:
                    return AnalyzeDataType.UNSIGNED_CHAR;

                case DataEncoding.SupportedTypes.UInt16Bits:
                    return AnalyzeDataType.UINT16;

                case DataEncoding.SupportedTypes.UInt32Bits:
                    return AnalyzeDataType.UINT32;

                case DataEncoding.SupportedTypes.UInt64Bits:
                    return AnalyzeDataType.UINT64;

                case DataEncoding.SupportedTypes.Float32Bits:
                    return AnalyzeDataType.FLOAT;

                case DataEncoding.SupportedTypes.Float64Bits:
                    return AnalyzeDataType.DOUBLE;

                default:
                    throw new JALTETORException("Unsupported datatype: " + e);
            }
        }

        /// <summary>
        /// Reading direction: BINARY, RGB, ALL and the other unlisted codes throw.
        /// </summary>
        private DataType AnalyzeToDataType(AnalyzeDataType dt) {
            DataEncoding enc;
            switch (dt) {
                case AnalyzeDataType.UNSIGNED_CHAR:
                    enc = DataEncoding.UInt8Bits;
                    break;
                case AnalyzeDataType.SIGNED_SHORT:
                    enc = DataEncoding.Int16Bits;
                    break;
                case AnalyzeDataType.SIGNED_INT:
                    enc = DataEncoding.Int32Bits;
                    break;
                case AnalyzeDataType.FLOAT:
                    enc = DataEncoding.Float32Bits;
                    break;
                case AnalyzeDataType.DOUBLE:
                    enc = DataEncoding.Float64Bits;
                    break;
                // COMPLEX is read as 32-bit floats, so reading such a header and writing it back
                // stores FLOAT (16) rather than COMPLEX (32).
                case AnalyzeDataType.COMPLEX:
                    enc = DataEncoding.Float32Bits;
                    break;
                case AnalyzeDataType.UINT16:
                    enc = DataEncoding.UInt16Bits;
                    break;
                case AnalyzeDataType.UINT32:
                    enc = DataEncoding.UInt32Bits;
                    break;
                case AnalyzeDataType.UINT64:
                    enc = DataEncoding.UInt64Bits;
                    break;
                case AnalyzeDataType.INT8:
                    enc = DataEncoding.Int8Bits;
                    break;
                case AnalyzeDataType.INT64:
                    enc = DataEncoding.Int64Bits;
                    break;
                default:
                    throw new JALTETORException("Unsupported datatype: " + dt);
            }
            return new DataType(enc, ByteOrder);
        }
        #endregion
    }
}
