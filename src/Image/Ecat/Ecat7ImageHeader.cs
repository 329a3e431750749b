/*
 * Maps named image header fields onto fixed byte offsets of one block that is read in big-endian
 * order. Each getter decodes from the block and each setter encodes into it through the base class
 * helpers. Fields run end to end as 2-byte shorts, 4-byte floats, ints and a uint, fixed-length
 * text and two trailing short arrays that end at byte 512. Data type, filter, processing, scatter
 * and reconstruction codes are stored as plain integers and cast to or from enum types on each
 * access. The caller supplies the block, so one class serves any block position.
 */
namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// Declares no fields of its own, so all state lives in the base class.
    /// </summary>
    internal class Ecat7ImageHeader : EcatBaseHeader
    {
        /// <summary>
        /// Unlike the 6.3 main header, the block comes from the caller and the byte order is
        /// big-endian.
        /// </summary>
        public Ecat7ImageHeader(int block) : base(block, ByteOrder.BigEndian) { }
        public Ecat7ImageHeader(byte[] bytes, int block) : base(bytes, block, ByteOrder.BigEndian) { }
        public Ecat7ImageHeader(System.IO.FileInfo file, int block) : base(file, block, ByteOrder.BigEndian) { }

        [Header]
        public EcatDataType DataType
        {
            // The cast does not check the stored short against the enum's named members, so an
            // unlisted code comes back as an unnamed enum value instead of failing.
            get { return (EcatDataType)GetShort(0); }
            // The enum is narrowed back to a short, which is all the two bytes at offset 0 can
            // hold.
            set { SetShort(0, (short)value); }
        }

        [Header]
        public short NumDimensions
        {
            // Four shorts at 2, 4, 6 and 8 follow DataType at 0.
            get { return GetShort(2); }
            set { SetShort(2, value); }
        }
        [Header]
        public short XDimension
        {
            get { return GetShort(4); }
            set { SetShort(4, value); }
        }
        [Header]
        public short YDimension
        {
            get { return GetShort(6); }
            set { SetShort(6, value); }
        }
        [Header]
        public short ZDimension
        {
            get { return GetShort(8); }
            set { SetShort(8, value); }
        }
        [Header]
        public float XOffset
        {
            // Plain four-byte floats start at 10 and run through ScaleFactor at 26, unlike the VAX
            // form used by the 6.3 main header.
            get { return GetFloat(10); }
            set { SetFloat(10, value); }
        }
        [Header]
        public float YOffset
        {
            get { return GetFloat(14); }
            set { SetFloat(14, value); }
        }
        [Header]
        public float ZOffset
        {
            get { return GetFloat(18); }
            set { SetFloat(18, value); }
        }
        [Header]
        public float ReconZoom
        {
            get { return GetFloat(22); }
            set { SetFloat(22, value); }
        }
        [Header]
        public float ScaleFactor
        {
            get { return GetFloat(26); }
            set { SetFloat(26, value); }
        }

        [Header]
        public short ImageMin
        {
            // ImageMin and ImageMax are shorts at 30 and 32, after ScaleFactor covers 26 to 29.
            get { return GetShort(30); }
            set { SetShort(30, value); }
        }
        [Header]
        public short ImageMax
        {
            get { return GetShort(32); }
            set { SetShort(32, value); }
        }
        [Header]
        public float XPixelSize
        {
            get { return GetFloat(34); }
            set { SetFloat(34, value); }
        }
        [Header]
        public float YPixelSize
        {
            get { return GetFloat(38); }
            set { SetFloat(38, value); }
        }
        [Header]
        public float ZPixelSize
        {
            get { return GetFloat(42); }
            set { SetFloat(42, value); }
        }
        [Header]
        public int FrameDuration
        {
            // A four-byte int at 46, with FrameStartTime following at 50.
            get { return GetInt(46); }
            set { SetInt(46, value); }
        }
        [Header]
        public int FrameStartTime
        {
            get { return GetInt(50); }
            set { SetInt(50, value); }
        }
        [Header]
        public EcatFilterCode FilterCode
        {
            // A short at 54, cast to the filter code enum with no range check.
            get { return (EcatFilterCode)GetShort(54); }
            set { SetShort(54, (short)value); }
        }
        [Header]
        public float XResolution
        {
            get { return GetFloat(56); }
            set { SetFloat(56, value); }
        }
        [Header]
        public float YResolution
        {
            get { return GetFloat(60); }
            set { SetFloat(60, value); }
        }
        [Header]
        public float ZResolution
        {
            get { return GetFloat(64); }
            set { SetFloat(64, value); }
        }
        [Header]
        public float NumRElements
        {
            // Stored as floats at 68 and 72, between the resolution floats and ZRotationAngle at
            // 76.
            get { return GetFloat(68); }
            set { SetFloat(68, value); }
        }
        [Header]
        public float NumAngles
        {
            get { return GetFloat(72); }
            set { SetFloat(72, value); }
        }
        [Header]
        public float ZRotationAngle
        {
            get { return GetFloat(76); }
            set { SetFloat(76, value); }
        }
        [Header]
        public float DecayCorrFctr
        {
            get { return GetFloat(80); }
            set { SetFloat(80, value); }
        }
        [Header]
        public EcatProcessingCode ProcessingCode
        {
            // Read as an unsigned four-byte value at 84, which is the only uint in the layout, and
            // then cast to the enum.
            get { return (EcatProcessingCode)GetUInt(84); }
            set { SetUInt(84, (uint)value); }
        }
        [Header]
        public int GateDuration
        {
            // Three ints at 88, 92 and 96 come before the filter floats that start at 100.
            get { return GetInt(88); }
            set { SetInt(88, value); }
        }
        [Header]
        public int RWaveOffset
        {
            get { return GetInt(92); }
            set { SetInt(92, value); }
        }
        [Header]
        public int NumAcceptedBeats
        {
            get { return GetInt(96); }
            set { SetInt(96, value); }
        }
        [Header]
        public float FilterCutoffFrequency
        {
            get { return GetFloat(100); }
            set { SetFloat(100, value); }
        }
        [Header]
        public float FilterResolution
        {
            get { return GetFloat(104); }
            set { SetFloat(104, value); }
        }
        [Header]
        public float FilterRampSlope
        {
            get { return GetFloat(108); }
            set { SetFloat(108, value); }
        }
        [Header]
        public short FilterOrder
        {
            // A lone short at 112 sits between two runs of floats, so FilterScatterFraction starts
            // at 114.
            get { return GetShort(112); }
            set { SetShort(112, value); }
        }
        [Header]
        public float FilterScatterFraction
        {
            get { return GetFloat(114); }
            set { SetFloat(114, value); }
        }
        [Header]
        public float FilterScatterSlope
        {
            get { return GetFloat(118); }
            set { SetFloat(118, value); }
        }
        [Header]
        public string Annotation
        {
            // Takes 40 bytes of text from 122 to 161, where Mt11 starts.
            get { return GetAsciiString(122, 40); }
            set { SetAsciiString(122, 40, value); }
        }
        [Header]
        public float Mt11
        {
            // Mt11 to Mt33 are nine floats covering 162 to 197.
            get { return GetFloat(162); }
            set { SetFloat(162, value); }
        }
        [Header]
        public float Mt12
        {
            get { return GetFloat(166); }
            set { SetFloat(166, value); }
        }
        [Header]
        public float Mt13
        {
            get { return GetFloat(170); }
            set { SetFloat(170, value); }
        }
        [Header]
        public float Mt21
        {
            get { return GetFloat(174); }
            set { SetFloat(174, value); }
        }
        [Header]
        public float Mt22
        {
            get { return GetFloat(178); }
            set { SetFloat(178, value); }
        }
        [Header]
        public float Mt23
        {
            get { return GetFloat(182); }
            set { SetFloat(182, value); }
        }
        [Header]
        public float Mt31
        {
            get { return GetFloat(186); }
            set { SetFloat(186, value); }
        }
        [Header]
        public float Mt32
        {
            get { return GetFloat(190); }
            set { SetFloat(190, value); }
        }
        [Header]
        public float Mt33
        {
            get { return GetFloat(194); }
            set { SetFloat(194, value); }
        }
        [Header]
        public float RFilterCutoff
        {
            get { return GetFloat(198); }
            set { SetFloat(198, value); }
        }
        [Header]
        public float RFilterResolution
        {
            get { return GetFloat(202); }
            set { SetFloat(202, value); }
        }
        [Header]
        public short RFilterCode
        {
            // Two shorts at 206 and 208 sit between the RFilter floats and ZFilterCutoff at 210.
            get { return GetShort(206); }
            set { SetShort(206, value); }
        }
        [Header]
        public short RFilterOrder
        {
            get { return GetShort(208); }
            set { SetShort(208, value); }
        }
        [Header]
        public float ZFilterCutoff
        {
            get { return GetFloat(210); }
            set { SetFloat(210, value); }
        }
        [Header]
        public float ZFilterResolution
        {
            get { return GetFloat(214); }
            set { SetFloat(214, value); }
        }
        [Header]
        public short ZFilterCode
        {
            get { return GetShort(218); }
            set { SetShort(218, value); }
        }
        [Header]
        public short ZFilterOrder
        {
            get { return GetShort(220); }
            set { SetShort(220, value); }
        }
        [Header]
        public float Mt14
        {
            // Mt14, Mt24 and Mt34 are stored apart from the nine-float run, at 222, 226 and 230.
            get { return GetFloat(222); }
            set { SetFloat(222, value); }
        }
        [Header]
        public float Mt24
        {
            get { return GetFloat(226); }
            set { SetFloat(226, value); }
        }
        [Header]
        public float Mt34
        {
            get { return GetFloat(230); }
            set { SetFloat(230, value); }
        }
        [Header]
        public EcatScatterType ScatterType
        {
            // Two enum-typed shorts at 234 and 236, followed by ReconViews at 238.
            get { return (EcatScatterType)GetShort(234); }
            set { SetShort(234, (short)value); }
        }
        [Header]
        public EcatReconType ReconType
        {
            get { return (EcatReconType)GetShort(236); }
            set { SetShort(236, (short)value); }
        }
        [Header]
        public short ReconViews
        {
            get { return GetShort(238); }
            set { SetShort(238, value); }
        }
        [Header]
        public short[] FillCti
        {
            // A count of 87 shorts spans 2 * 87 = 174 bytes, from 240 to 413.
            get { return GetArray<short>(240, 87, 2 * 87); }
            set { SetArray(value, 240, 2 * 87); }
        }
        [Header]
        public short[] FillUser
        {
            // A count of 49 shorts spans 98 bytes, from 414 to 511, which closes the 512-byte
            // block.
            get { return GetArray<short>(414, 49, 2 * 49); }
            set { SetArray(value, 414, 2 * 49); }
        }

        public override string Name
        {
            get { return "Ecat 7 image header"; }
        }

    }
}
