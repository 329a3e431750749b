/*
 * Maps the generic image header onto an ECAT 6.3 main header, a matrix directory and one image
 * subheader per plane. A header is either read from a file, with subheaders taken in directory
 * order, or built from another header by laying out one directory entry and subheader per plane
 * before the values are copied in. File-wide values live in the main header. Per-plane values are
 * read from plane 0, or from the first plane of a frame, and written to every subheader.
 */
using System;
using System.IO;
using ValleVik.Common;

namespace ValleVik.Image.Ecat
{
    /* Class for handling Ecat 6.3 image headers: one subheader per plane */
    class Ecat63Header : EcatHeader, INativeHeader
    {
        /// <summary>
        /// Data type code of an image file in the main header.
        /// </summary>
        private const short ImageFileType = 2;

        #region Constructors
        /// <summary>
        /// The directory is laid out as for frames of one plane each, so every plane gets its own
        /// entry, subheader block and data blocks; its id names the frame and plane.
        /// </summary>
        private Ecat63Header(Dimensions d, DataEncoding e)
        {
            matrixDirectory = new EcatMatrixDirectory(new Dimensions(d.Columns, d.Rows, 1, d.TotalPlanes),
                                                      new DataType(e, ByteOrder.LittleEndian));
            mainHeader = new Ecat63MainHeader();
            for (int i = 0; i < d.TotalPlanes; i++)
            {
                // Each directory block holds 31 entries, so plane i goes to block i / 31, entry i
                // % 31, and the id carries 1-based frame and plane numbers; with 15 planes, i = 40
                // lands in block 1, entry 9, as frame 3, plane 11.
                MatrixDirectory[i / 31].SetMatrixId(i % 31, i / d.Planes + 1, i % d.Planes + 1, 0, 0, 0);
                // Each subheader is bound to the subheader block of its own directory entry and
                // starts as a 2-D image with calibration factor 1.
                Ecat63ImageHeader ih = new Ecat63ImageHeader(MatrixDirectory[i / 31].GetSubheaderBlock(i % 31));
                ih.NumDimensions = 2;
                ih.EcatCalibrationFactor = 1;
                imageHeaders.Add(ih);
            }
            // A header built this way is always marked with image file type code 2.
            MainHeader.FileType = ImageFileType;
        }

        public Ecat63Header(ImageHeader h)
            : this(h.Dimensions, h.Datatype.Encoding)
        {
            // Runs after the chained constructor has made one subheader per plane, so per-plane
            // values copied in have headers to land in.
            CopyHeaderValues(h);
        }

        /// <summary>
        /// Subheaders are read in the directory's frame and plane order.
        /// </summary>
        public Ecat63Header(string file)
        {
            FileInfo fi = new FileInfo(file);
            mainHeader = new Ecat63MainHeader(fi);
            matrixDirectory = new EcatMatrixDirectory(fi, ByteOrder.LittleEndian);
            // FrameTimes relies on this order keeping all planes of a frame together, since it
            // reads frame f from subheader f times the plane count.
            foreach (int i in MatrixDirectory.GetSubheaderBlocks())
            {
                imageHeaders.Add(new Ecat63ImageHeader(fi, i));
            }
        }
        #endregion

        public void Write(Stream s)
        {
            // The main header, the directory and then the subheaders are written to the one stream
            // in that order.
            this.MainHeader.Write(s);
            this.MatrixDirectory.Write(s);
            foreach (Ecat63ImageHeader h in imageHeaders)
            {
                h.Write(s);
            }
        }

        #region Properties
        public Ecat63MainHeader MainHeader
        {
            get { return mainHeader as Ecat63MainHeader; }
        }

        protected Ecat63ImageHeader BaseHeader
        {
            // Plane 0's subheader stands for all planes when the data type, pixel size and matrix
            // size are read.
            get { return imageHeaders[0] as Ecat63ImageHeader; }
        }

        /* Subheader of plane i, planes counted across frames */
        public Ecat63ImageHeader GetImageHeader(int i)
        {
            return imageHeaders[i] as Ecat63ImageHeader;
        }

        public override AcquisitionType AcquisitionType
        {
            get
            {
                EcatAcquisitionType t = (EcatAcquisitionType)MainHeader.AcquisitionType;
                // Dynamic emission counts as dynamic, and so does an undefined type with more than
                // one frame; everything else is static. The setter maps anything other than
                // Dynamic or Static to Undefined.
                return (t == EcatAcquisitionType.Dynamic_emission || (t == EcatAcquisitionType.Undefined && MainHeader.NumFrames > 1))
                    ? AcquisitionType.Dynamic : AcquisitionType.Static;
            }
            set
            {
                MainHeader.AcquisitionType = (short)(value == AcquisitionType.Dynamic ? EcatAcquisitionType.Dynamic_emission :
                    value == AcquisitionType.Static ? EcatAcquisitionType.Static_emission : EcatAcquisitionType.Undefined);
            }
        }

        /* 6.3 keeps no branching fraction; a known isotope gives its own */
        public override Isotope Isotope
        {
            get
            {
                // The code and half-life come from the file, but the branching factor is looked up
                // by parsing the isotope code; the setter stores only the name and the half-life
                // in seconds.
                return new Isotope(MainHeader.IsotopeCode,
                                   new TimeQuantity(MainHeader.IsotopeHalflife, TimeUnit.Second),
                                   Isotope.Parse(MainHeader.IsotopeCode).BranchingFactor);
            }
            set
            {
                MainHeader.IsotopeCode = value.Name;
                MainHeader.IsotopeHalflife = (float)value.Halflife(TimeUnit.Second);
            }
        }

        public override string Radiopharma
        {
            get { return MainHeader.Radiopharmaceutical; }
            set { MainHeader.Radiopharmaceutical = value; }
        }

        public override string StudyDescription
        {
            get { return MainHeader.StudyDescription; }
            set { MainHeader.StudyDescription = value; }
        }

        public override string Facility
        {
            get { return MainHeader.FacilityName; }
            set { MainHeader.FacilityName = value; }
        }

        public override string SystemDescription
        {
            get { return MainHeader.SystemType.ToString(); }
            // The system type is read-only here; assignments are ignored.
            set { }
        }

        public override PersonName Operator
        {
            get { return (PersonName)MainHeader.OperatorName; }
            // Names are stored as one "Last, First" string and read back through PersonName's
            // explicit conversion.
            set { MainHeader.OperatorName = value.LastName + ", " + value.FirstNames; }
        }

        public override PersonName Physician
        {
            get { return (PersonName)MainHeader.PhysicianName; }
            set { MainHeader.PhysicianName = value.LastName + ", " + value.FirstNames; }
        }

        /* Name, id and sex ('M', 'F' or 'U') */
        public override PersonInfo PatientInfo
        {
            get
            {
                PersonInfo pi = new PersonInfo();
                pi.Name = (PersonName)MainHeader.PatientName;
                pi.Id = MainHeader.PatientId;
                pi.Sex = EcatToPatientSex((EcatPatientSex)MainHeader.PatientSex);
                return pi;
            }
            set
            {
                MainHeader.PatientName = value.Name.LastName + ", " + value.Name.FirstNames;
                MainHeader.PatientId = value.Id;
                MainHeader.PatientSex = (char)PatientSexToEcat(value.Sex);
            }
        }

        /* The scan start is kept as separate date and time fields */
        public override DateTime StudyStartTime
        {
            get
            {
                Ecat63MainHeader m = MainHeader;
                // A year, month or day below 1 means no date was stored and gives DefaultTime;
                // hour, minute and second are not checked, so out-of-range values make the
                // DateTime constructor throw.
                if (m.ScanStartYear < 1 || m.ScanStartMonth < 1 || m.ScanStartDay < 1)
                    return DefaultTime;
                return new DateTime(m.ScanStartYear, m.ScanStartMonth, m.ScanStartDay,
                                    m.ScanStartHour, m.ScanStartMinute, m.ScanStartSecond, DateTimeKind.Local);
            }
            set
            {
                Ecat63MainHeader m = MainHeader;
                // Milliseconds and the DateTime kind are dropped, so reading back gives a local
                // time to the second.
                m.ScanStartYear = (short)value.Year;
                m.ScanStartMonth = (short)value.Month;
                m.ScanStartDay = (short)value.Day;
                m.ScanStartHour = (short)value.Hour;
                m.ScanStartMinute = (short)value.Minute;
                m.ScanStartSecond = (short)value.Second;
            }
        }

        public override DateTime ScanStartTime
        {
            get { return StudyStartTime; }
            set { StudyStartTime = value; }
        }

        /* Integers of 2 bytes are written in VAX order, other types as for ECAT 7 */
        public override DataType Datatype
        {
            get
            {
                return EcatToDataType((EcatDataType)BaseHeader.DataType);
            }
            set
            {
                // Any 2-byte encoding is written as the VAX integer code, and other encodings go
                // through the shared mapping. The code goes into the main header and every
                // subheader, while the getter reads plane 0's.
                EcatDataType dt = value.Encoding.BytesPerValue == 2 ? EcatDataType.VaxIx2 : DataTypeToEcat(value.Encoding);
                MainHeader.DataType = (short)dt;
                foreach (Ecat63ImageHeader h in imageHeaders)
                {
                    h.DataType = (short)dt;
                }
            }
        }

        /* Pixel size and plane separation are stored in cm */
        public override Voxel VoxelSize
        {
            get
            {
                // Stored centimetres are multiplied by 10, so a pixel size of 0.2 gives 2, and X
                // and Y share the one pixel size.
                return new Voxel(BaseHeader.PixelSize * 10, BaseHeader.PixelSize * 10, MainHeader.PlaneSeparation * 10);
            }
            set
            {
                // Only SizeX and SizeZ are stored; SizeY has no field of its own and is not
                // written.
                MainHeader.PlaneSeparation = (float)(value.SizeZ * 0.1);
                foreach (Ecat63ImageHeader h in imageHeaders)
                {
                    h.PixelSize = (float)(value.SizeX * 0.1);
                }
            }
        }

        public override Dimensions Dimensions
        {
            get
            {
                // Columns and rows come from plane 0's subheader, and the other four sizes from
                // the main header.
                int[] size = {
                                BaseHeader.Dimension1,
                                BaseHeader.Dimension2,
                                MainHeader.NumPlanes,
                                MainHeader.NumFrames,
                                MainHeader.NumGates,
                                MainHeader.NumBedPos
                            };
                return new Dimensions(size);
            }
            set
            {
                MainHeader.NumPlanes = (short)value.Planes;
                MainHeader.NumFrames = (short)value.Frames;
                MainHeader.NumGates = (short)value.Gates;
                MainHeader.NumBedPos = (short)value.BedPositions;
                foreach (Ecat63ImageHeader h in imageHeaders)
                {
                    h.Dimension1 = (short)value.Columns;
                    h.Dimension2 = (short)value.Rows;
                }
            }
        }

        /* Start and duration in ms, from the first plane of each frame; written to all its planes */
        public override IStartEndTimeSeries FrameTimes
        {
            get
            {
                int planes = MainHeader.NumPlanes;
                double[] s = new double[MainHeader.NumFrames];
                double[] e = new double[s.Length];
                for (int i = 0; i < s.Length; i++)
                {
                    // The first plane of frame i is subheader i times the plane count, so with 15
                    // planes frame 2 is read from subheader 30.
                    s[i] = GetImageHeader(i * planes).FrameStartTime;
                    e[i] = s[i] + GetImageHeader(i * planes).FrameDuration;
                }
                return new StartEndTimeSeries(s, e, TimeUnit.Millisecond);
            }
            set
            {
                int planes = MainHeader.NumPlanes;
                double[] s = value.StartTimes.GetValues(TimeUnit.Millisecond);
                double[] d = value.Durations.GetValues(TimeUnit.Millisecond);
                // Subheader i takes the values of frame i / planes, and the loop stops at the last
                // subheader or when the series runs out of frames. The int casts truncate, so
                // 1500.7 ms is stored as 1500.
                for (int i = 0; i < imageHeaders.Count && i / planes < value.Length; i++)
                {
                    GetImageHeader(i).FrameStartTime = (int)s[i / planes];
                    GetImageHeader(i).FrameDuration = (int)d[i / planes];
                }
            }
        }
        #endregion
    }
}
