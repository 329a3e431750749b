/*
 * Reads, builds and writes ECAT 7 image headers, which consist of a main header, a matrix
 * directory and a list of image subheaders kept in the base class. When built from a file, it
 * reads the main header, then the big-endian directory, then one subheader for each block number
 * the directory lists. When built from another ImageHeader, it sizes the directory and one
 * subheader per frame from the source's dimensions, then copies every value through this class's
 * property setters. Most properties read from the main header or from the first subheader, and
 * write to the main header or to every subheader, converting units and time forms on the way.
 */
using System;
using System.IO;
using ValleVik.Common;
namespace ValleVik.Image.Ecat
{
    /* Class for handling Ecat7 image headers     */
    class Ecat7Header : EcatHeader, INativeHeader
    {
        #region Constructors
        /// <summary>
        /// Only called by the ImageHeader constructor below, which passes the source's dimensions
        /// and a data type already forced to big-endian.
        /// </summary>
        private Ecat7Header(Dimensions d, DataType dt)
        {
            // The directory is built first because each subheader takes its block from it, and one
            // subheader is created per frame; frame i is entry i % 31 of directory block i / 31. The subheaders must exist before CopyHeaderValues
            // runs, since the Datatype, VoxelSize, Dimensions and FrameTimes setters write into
            // every subheader and change nothing on an empty list.
            matrixDirectory = new EcatMatrixDirectory(d, dt);
            mainHeader = new Ecat7MainHeader();
            for (int i = 0; i < d.Frames; i++)
            {
                // For example, frame 40 takes entry 9 of directory block 1, and frame 30 takes
                // entry 30 of block 0.
                imageHeaders.Add(new Ecat7ImageHeader(MatrixDirectory[i / 31].GetSubheaderBlock(i % 31)));
            }
            SetDefaultValues();
            this.MainHeader.MagicNumber = "MATRIX7";
        }

        /// <summary>
        /// Keeps the source's encoding but makes the byte order big-endian. The parameter's static
        /// type is ImageHeader, so the CopyHeaderValues(ImageHeader) overload runs rather than the
        /// IImageHeader one.
        /// </summary>
        public Ecat7Header(ImageHeader h)
            : this(h.Dimensions, new DataType(h.Datatype.Encoding, ByteOrder.BigEndian))
        {
            CopyHeaderValues(h);
        }

        public Ecat7Header(string file)
        {
            FileInfo fi = new FileInfo(file);
            mainHeader = new Ecat7MainHeader(fi);
            // The directory is decoded as big-endian, and the block numbers it returns decide how
            // many subheaders are read, so the list length comes from the directory and not from
            // NumFrames.
            matrixDirectory = new EcatMatrixDirectory(fi, ByteOrder.BigEndian);
            foreach (int i in MatrixDirectory.GetSubheaderBlocks())
            {
                imageHeaders.Add(new Ecat7ImageHeader(fi, i));
            }
        }
        #endregion

        /// <summary>
        /// The parts go to the stream one after another: main header, then directory, then each
        /// subheader in list order, which is frame order for headers built from dimensions.
        /// </summary>
        public void Write(Stream s)
        {
            this.MainHeader.Write(s);
            this.MatrixDirectory.Write(s);
            foreach (Ecat7ImageHeader h in imageHeaders)
            {
                h.Write(s);
            }
        }
        #region Properties
        public Ecat7MainHeader MainHeader
        {
            get { return mainHeader as Ecat7MainHeader; }
        }

        /// <summary>
        /// The first subheader stands for the whole image when columns, rows, data type and voxel
        /// size are read. With an empty subheader list the index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected Ecat7ImageHeader BaseHeader
        {
            get { return imageHeaders[0] as Ecat7ImageHeader; }
        }

        /// <summary>
        /// i is a 0-based index into the subheader list and is used as the frame index by
        /// FrameTimes.
        /// </summary>
        public Ecat7ImageHeader GetImageHeader(int i)
        {
            return imageHeaders[i] as Ecat7ImageHeader;
        }

        public override DataQuantity InjectedDose
        {
            get
            {
                // The main header keeps the dose as a float in mCi. The setter converts any unit to
                // that one first.
                return new DataQuantity(MainHeader.Dosage, DataUnit.MilliCurie);
            }
            set
            {
                MainHeader.Dosage = (float)(value.Convert(DataUnit.MilliCurie));
            }
        }

        /* Get or set the acquisition type                */
        public override AcquisitionType AcquisitionType
        {
            get
            {
                // Undefined with NumFrames 1 reads as Dynamic, Undefined with NumFrames 0 reads as
                // Static, and Static_emission or any other defined code reads as Static.
                if ((MainHeader.AcquisitionType == EcatAcquisitionType.Undefined && MainHeader.NumFrames > 0) ||
                    MainHeader.AcquisitionType == EcatAcquisitionType.Dynamic_emission)
                {
                    return AcquisitionType.Dynamic;
                }
                else
                {
                    return AcquisitionType.Static;
                }
            }
            set
            {
                if (value == AcquisitionType.Dynamic)
                {
                    MainHeader.AcquisitionType = EcatAcquisitionType.Dynamic_emission;
                }
                else if (value == AcquisitionType.Static)
                {
                    MainHeader.AcquisitionType = EcatAcquisitionType.Static_emission;
                }
                else
                {
                    // Values other than Dynamic and Static, such as Other, store Undefined, which
                    // the getter reads back as Dynamic whenever NumFrames is above zero.
                    MainHeader.AcquisitionType = EcatAcquisitionType.Undefined;
                }
            }
        }

        /* Get or set the isotope                          */        
        public override Isotope Isotope
        {
            get
            {
                return new Isotope(MainHeader.IsotopeName,
                                   new TimeQuantity(MainHeader.IsotopeHalflife, TimeUnit.Second),
                                   MainHeader.BranchingFraction);
            }
            set
            {
                MainHeader.IsotopeName = value.Name;
                // The half-life is stored in seconds as a float, matching the TimeUnit.Second used
                // by the getter.
                MainHeader.IsotopeHalflife = (float)(value.Halflife(TimeUnit.Second));
                MainHeader.BranchingFraction = (float)(value.BranchingFactor);
            }
        }

        public override DataUnit Dataunit
        {
            get
            {
                // The unit is kept as text in the main header and parsed on every read, and the
                // setter stores UnitString.
                return DataUnit.Parse(MainHeader.DataUnits);
            }
            set
            {
                MainHeader.DataUnits = value.UnitString;
            }
        }

        /* Get or set the injection time (Tracer Injection  */
        /* Date/Time = DoseStartTime in main header)        */
        public override DateTime DoseStartTime
        {
            get
            {
                // EcatToDateTime accepts the stored value either as seconds since EcatBaseTime or
                // as a year-month-day number.
                return EcatToDateTime(MainHeader.DoseStartTime);
            }
            set
            {
                // Stored as whole seconds since EcatBaseTime, and any time at or before that base
                // is stored as 0.
                MainHeader.DoseStartTime = DateTimeToEcatSeconds(value);
            }
        }

        /* Administrative facility where image is acquired */
        public override string Facility
        {
            get
            {
                return MainHeader.FacilityName;
            }
            set
            {
                MainHeader.FacilityName = value;
            }
        }

        /* Get or set the image operator                   */
        public override PersonName Operator
        {
            get
            {
                // The explicit conversion turns the stored text back into a PersonName, and the
                // setter stores "LastName, FirstNames".
                return (PersonName)MainHeader.OperatorName;
            }
            set
            {
                MainHeader.OperatorName = value.LastName + ", " + value.FirstNames;
            }
        }

        /* Get or set the referring physician name         */
        public override PersonName Physician
        {
            get
            {
                return (PersonName)MainHeader.PhysicianName;
            }
            set
            {
                MainHeader.PhysicianName = value.LastName + ", " + value.FirstNames;
            }
        }

        /* Get or set the patient info                   */
        public override PersonInfo PatientInfo
        {
            get
            {
                // The stored dexterity code is passed as text in the third argument, the birth
                // date goes through the same decoding as the dose time, and the last argument is
                // left empty.
                return new PersonInfo((PersonName)MainHeader.PatientName,
                                   MainHeader.PatientId,
                                   MainHeader.PatientDexterity.ToString(),
                                   EcatToPatientSex(MainHeader.PatientSex),
                                   EcatToDateTime(MainHeader.PatientBirthDate),
                                   MainHeader.PatientHeight,
                                   MainHeader.PatientWeight,
                                   String.Empty);
            }
            set
            {
                MainHeader.PatientName = value.Name.LastName + ", " + value.Name.FirstNames;
                MainHeader.PatientId = value.Id;
                // The incoming value's own dexterity is not used; the main header always receives
                // DextUnknown.
                MainHeader.PatientDexterity = EcatPatientDexterity.DextUnknown; 
                MainHeader.PatientSex = PatientSexToEcat(value.Sex);
                // The birthday is written in the year*10000 + month*100 + day form, which
                // EcatToDateTime decodes back to that day at midnight.
                MainHeader.PatientBirthDate = DateTimeToEcatDate(value.Birthday);
                MainHeader.PatientHeight = value.Height;
                MainHeader.PatientWeight = value.Weight;
            }
        }

        public override string SystemDescription
        {
            get
            {
                // The getter returns the system type code as text, and the setter ignores its
                // value.
                return MainHeader.SystemType.ToString();
            }
            set
            {
            }
        }
        /* Get or set the image datatype     */
        public override DataType Datatype
        {
            get
            {
                // Only the first subheader's code is read; EcatToDataType turns it into an
                // encoding and a byte order.
                return EcatToDataType(BaseHeader.DataType);
            }
            set
            {
                // Every existing subheader gets the same ECAT code, and an encoding that
                // DataTypeToEcat does not map throws before FileType is touched.
                foreach (Ecat7ImageHeader h in imageHeaders)
                {
                    h.DataType = DataTypeToEcat(value.Encoding);
                }
                // One matrix per frame is a volume; ECAT 7 has volume types for 8 and 16 bits only.
                MainHeader.FileType = value.Encoding.BytesPerValue == 1 ? EcatImageType.ecat7_VOLUME8 : EcatImageType.ecat7_VOLUME16;
            }
        }

        /* Get or set the voxel dimensions     */
        public override Voxel VoxelSize
        {
            get
            {
                Ecat7ImageHeader bh = BaseHeader;
                // The subheaders hold the size at one tenth of the Voxel scale, so a stored 0.2
                // reads as 2.
                return new Voxel(bh.XPixelSize * 10, bh.YPixelSize * 10, bh.ZPixelSize * 10);
            }
            set
            {
                foreach (Ecat7ImageHeader h in imageHeaders)
                {
                    // The inverse of the getter's factor of 10, narrowed to float, so a size of 2
                    // is stored as 0.2.
                    h.XPixelSize = (float)(value.SizeX * 0.1);
                    h.YPixelSize = (float)(value.SizeY * 0.1);
                    h.ZPixelSize = (float)(value.SizeZ * 0.1);
                }
            }
        }

        /* Get or set the matrix dimensions    */
        public override Dimensions Dimensions
        {
            get
            {
                // Columns and rows come from the first subheader and the rest from the main
                // header, in the order columns, rows, planes, frames, gates, bed positions.
                int[] size = {
                                BaseHeader.XDimension,
                                BaseHeader.YDimension,
                                MainHeader.NumPlanes,
                                MainHeader.NumFrames,
                                MainHeader.NumGates,
                                MainHeader.NumBedPos
                            };
                return new Dimensions(size);
            }
            set
            {
                // The int values are narrowed to short; in the default unchecked context values
                // above 32767 wrap.
                MainHeader.NumPlanes = (short)value.Planes;
                MainHeader.NumFrames = (short)value.Frames;
                MainHeader.NumGates = (short)value.Gates;
                MainHeader.NumBedPos = (short)value.BedPositions;
                // This setter only updates existing subheaders, so the number of subheaders stays
                // as it was even when the frame count changes. Each subheader is marked
                // 3-dimensional, with Z equal to the plane count.
                foreach (Ecat7ImageHeader h in imageHeaders)
                {
                    h.NumDimensions = 3;
                    h.XDimension = (short)value.Columns;
                    h.YDimension = (short)value.Rows;
                    h.ZDimension = (short)value.Planes;
                }
            }
        }

        /* Get or set the study description                */
        public override string StudyDescription
        {
            get
            {
                return MainHeader.StudyDescription;
            }
            set
            {
                MainHeader.StudyDescription = value;
            }
        }

        public override string Radiopharma
        {
            get
            {
                return MainHeader.Radiopharmaceutical;
            }
            set
            {
                MainHeader.Radiopharmaceutical = value;
            }
        }
        
        public override DateTime ScanStartTime
        {
            get
            {
                // ScanStartTime and StudyStartTime both map to MainHeader.ScanStartTime, so
                // setting one also changes the other.
                return StudyStartTime;
            }
            set
            {
                StudyStartTime = value;
            }
        }

        /* Get or set the study starttime (image time)    */
        public override DateTime StudyStartTime
        {
            get
            {
                return EcatToDateTime(MainHeader.ScanStartTime);
            }
            set
            {
                MainHeader.ScanStartTime = DateTimeToEcatSeconds(value);
            }
        }

        public override IStartEndTimeSeries FrameTimes
        {
            get
            {
                // The arrays are sized from the main header's frame count, while the loop runs
                // over the subheaders. End times are start plus duration in milliseconds, so a
                // start of 60000 with a duration of 30000 gives an end of 90000.
                double[] s = new double[this.Dimensions.Frames];
                double[] e = new double[this.Dimensions.Frames];
                for (int i = 0; i < imageHeaders.Count; i++)
                {
                    s[i] = this.GetImageHeader(i).FrameStartTime;
                    e[i] = s[i] + this.GetImageHeader(i).FrameDuration;
                }
                return new StartEndTimeSeries(s, e, TimeUnit.Millisecond);
            }
            set
            {
                // Only as many frames as both the series and the subheader list hold are copied,
                // and millisecond values are truncated to int, so 1500.7 becomes 1500.
                for (int i = 0; i < value.Length && i < imageHeaders.Count; i++)
                {
                    this.GetImageHeader(i).FrameDuration = (int)(value.Durations.GetValues(TimeUnit.Millisecond)[i]);
                    this.GetImageHeader(i).FrameStartTime = (int)(value.StartTimes.GetValues(TimeUnit.Millisecond)[i]);
                }
            }
        }
        #endregion
    }
}
