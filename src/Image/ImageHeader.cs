/*
 * Abstract base for image headers. Every IImageHeader property is virtual, with a getter that
 * returns a fixed default and a setter that drops its value, so a subclass keeps only the fields
 * it overrides and all others read as defaults. The indexer exposes the properties under
 * HeaderField keys. The two CopyHeaderValues overloads fill this header either from any
 * IImageHeader through that indexer or from another ImageHeader property by property. Both write
 * through the virtual setters, so when two setters share storage, the later assignment wins. The
 * header also serves as a tree node whose children, one per HeaderField, are built on first access
 * and then kept.
 */
using System;
using System.Collections.Generic;
using ValleVik.Common;
namespace ValleVik.Image
{
    using HeaderField = HeaderValue.HeaderField;

    /*  Base class to handle image headers  */
    public abstract class ImageHeader : IImageHeader
    {
        /// <summary>
        /// A DateTime of zero ticks, used as the default time by the property getters and by
        /// CopyHeaderValues.
        /// </summary>
        public static readonly DateTime DefaultTime = new DateTime(0, DateTimeKind.Local);
        /// <summary>
        /// Holds the child tree; it stays null until Childs is first read.
        /// </summary>
        private HeaderNode headerTree = null;

        /// <summary>
        /// GetProperties() without arguments returns public properties only. HeaderAttribute is
        /// looked up on each property itself, without inheritance, and each value is read once at
        /// call time.
        /// </summary>
        protected static IList<ITreeNode> ListProperties(object o)
        {
            List<ITreeNode> l = new List<ITreeNode>();
            System.Reflection.PropertyInfo[] piA = o.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo pi in piA)
            {
                if (pi.GetCustomAttributes(typeof(HeaderAttribute), false).Length > 0)
                {
                    l.Add(new HeaderNode(pi.Name, pi.GetValue(o, null)));
                }
            }
            return l;
        }

        protected void SetDefaultValues()
        {
        }

        /// <summary>
        /// Each field is read through hdr's indexer and handed to the matching setter, so fields
        /// this class does not store are dropped by the no-op setters. PatientOrientation is not
        /// copied here.
        /// </summary>
        protected void CopyHeaderValues(IImageHeader hdr)
        {
            // ParseDataType returns DataType.Default for text it cannot split into an encoding and
            // an order.
            this.Datatype = ParseDataType(hdr[HeaderField.DataType].GetString(String.Empty));
            this.Dataunit = DataUnit.Parse(hdr[HeaderField.DataUnit].GetString(String.Empty));
            // Only columns, rows, planes and frames are passed, so gates and bed positions are not
            // copied by this overload.
            int[] dim = { hdr[HeaderField.Columns].GetInt32(0), 
                                            hdr[HeaderField.Rows].GetInt32(0), 
                                            hdr[HeaderField.Planes].GetInt32(0), 
                                            hdr[HeaderField.Frames].GetInt32(0) };
            this.Dimensions = new Dimensions(dim);
            this.DoseStartTime = hdr[HeaderField.InjectionTime].GetDateTime(DefaultTime);
            this.Facility = hdr[HeaderField.Facility].GetString(String.Empty);
            this.FrameTimes = new StartEndTimeSeries(hdr[HeaderField.FrameStartTimes].ToDoubleArray(),
                                                hdr[HeaderField.FrameDurations].ToDoubleArray(),
                                                TimeUnit.Millisecond, true);
            // The dose amount and its unit come from two separate fields: the number from Dose and
            // the unit parsed from DoseUnit.
            this.InjectedDose = new DataQuantity(hdr[HeaderField.Dose].GetDouble(0), 
                                                 DataUnit.Parse(hdr[HeaderField.DoseUnit].GetString(String.Empty)));
            // Text that names no AcquisitionType member, compared without case, becomes Other.
            this.AcquisitionType = ParseEnum<AcquisitionType>(hdr[HeaderField.AcquisitionType].GetString(String.Empty),
                                                              AcquisitionType.Other);
            this.Isotope = ValleVik.Isotope.Parse(hdr[HeaderField.Isotope].GetString(String.Empty));
            this.Modality = ParseEnum<ImageModality>(hdr[HeaderField.Modality].GetString(String.Empty), ImageModality.Unknown);
            this.Operator = (PersonName)hdr[HeaderField.Operator].GetString(String.Empty);
            // With the default of three zeros, the origin is at 0, 0, 0.
            this.Origin = new Point(hdr[HeaderField.ImagePosition].ToDoubleArray(new double[3]));
            // The sex text is parsed without case and falls back to Unknown. Dexterity and the
            // final field are passed empty.
            this.PatientInfo = new PersonInfo(new PersonName(hdr[HeaderField.PatientName].GetString(String.Empty)),
                                           hdr[HeaderField.PatientId].GetString(String.Empty),
                                           String.Empty, ParseEnum(hdr[HeaderField.PatientSex].GetString(String.Empty), Sex.Unknown),
                                           hdr[HeaderField.PatientBirthDate].GetDateTime(DefaultTime),
                                           hdr[HeaderField.PatientHeight].GetDouble(0),
                                           hdr[HeaderField.PatientWeight].GetDouble(0),
                                           String.Empty);
            this.Physician = (PersonName)hdr[HeaderField.Physician].GetString(String.Empty);
            this.Radiopharma = hdr[HeaderField.Radiopharma].GetString(String.Empty);
            // On Ecat7Header, ScanStartTime and StudyStartTime write the same main-header field,
            // so the StudyStartTime value set two lines later is the one that remains.
            this.ScanStartTime = hdr[HeaderField.ScanStartTime].GetDateTime(DefaultTime);
            this.StudyDescription = hdr[HeaderField.StudyDescription].GetString(String.Empty);
            this.StudyStartTime = hdr[HeaderField.StudyStartTime].GetDateTime(DefaultTime);
            this.SystemDescription = hdr[HeaderField.SystemDescription].GetString(String.Empty);
            // The defaults are a 1, 1, 1 voxel and the three unit axes.
            this.VoxelSize = new Voxel(hdr[HeaderField.VoxelSize].ToDoubleArray(new double[]{1,1,1}));
            this.XDirection = new Point(hdr[HeaderField.ImageOrientationX].ToDoubleArray(new double[]{1,0,0}));
            this.YDirection = new Point(hdr[HeaderField.ImageOrientationY].ToDoubleArray(new double[]{0,1,0}));
            this.ZDirection = new Point(hdr[HeaderField.ImageOrientationZ].ToDoubleArray(new double[]{0,0,1}));
        }

        /// <summary>
        /// Chosen over the IImageHeader overload whenever the argument's static type is ImageHeader
        /// or a subclass of it. Unlike that overload, it copies the whole Dimensions value,
        /// including gates and bed positions, as well as PatientOrientation.
        /// </summary>
        protected void CopyHeaderValues(ImageHeader hdr)
        {
            // The source's encoding is kept, but the byte order is always set to big-endian.
            this.Datatype = new DataType(hdr.Datatype.Encoding, ByteOrder.BigEndian);
            this.Dataunit = hdr.Dataunit;
            // Dimensions is set before FrameTimes, so a getter that sizes frame arrays from
            // Dimensions already sees the new frame count.
            this.Dimensions = hdr.Dimensions;
            this.Facility = hdr.Facility;
            this.FrameTimes = hdr.FrameTimes;
            this.InjectedDose = hdr.InjectedDose;
            this.AcquisitionType = hdr.AcquisitionType;
            this.Isotope = hdr.Isotope;
            this.Modality = hdr.Modality;
            this.Operator = hdr.Operator;
            this.Origin = hdr.Origin;
            this.PatientInfo = hdr.PatientInfo;
            this.PatientOrientation = hdr.PatientOrientation;
            this.Physician = hdr.Physician;
            this.Radiopharma = hdr.Radiopharma;
            // On Ecat7Header this and StudyStartTime share one field, so StudyStartTime, assigned
            // two lines later, is what the target keeps.
            this.ScanStartTime = hdr.ScanStartTime;
            this.StudyDescription = hdr.StudyDescription;
            this.StudyStartTime = hdr.StudyStartTime;
            // After the study start: Interfile stores the dose time relative to it.
            this.DoseStartTime = hdr.DoseStartTime;
            this.SystemDescription = hdr.SystemDescription;
            this.VoxelSize = hdr.VoxelSize;
            this.XDirection = hdr.XDirection;
            this.YDirection = hdr.YDirection;
            this.ZDirection = hdr.ZDirection;
        }

        private static DataType ParseDataType(string s)
        {
            // The text is split at the first run of spaces into at most two parts, with empty
            // parts removed. The first part names the encoding and the second names the byte
            // order.
            string[] arr = s.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // An encoding name that matches no SupportedTypes member, compared without case,
                // falls back to UInt16Bits rather than failing.
                DataEncoding de = (DataEncoding)ParseEnum<DataEncoding.SupportedTypes>(arr[0], 
                                                DataEncoding.SupportedTypes.UInt16Bits);
                // Text without a second part makes this index throw, and text with no part at all
                // fails at arr[0]; either way, the catch returns DataType.Default.
                string order = arr[1];
                ByteOrder bo;
                if (ByteOrder.Vax.Name.Equals(order, StringComparison.InvariantCultureIgnoreCase))
                {
                    bo = ByteOrder.Vax;
                }
                else if (ByteOrder.BigEndian.Name.Equals(order, StringComparison.InvariantCultureIgnoreCase))
                {
                    bo = ByteOrder.BigEndian;
                }
                else if (ByteOrder.LittleEndian.Name.Equals(order, StringComparison.InvariantCultureIgnoreCase))
                {
                    bo = ByteOrder.LittleEndian;
                }
                else if (ByteOrder.MiddleEndian.Name.Equals(order, StringComparison.InvariantCultureIgnoreCase))
                {
                    bo = ByteOrder.MiddleEndian;
                }
                else
                {
                    // An order name that matches none of the four known names, compared without
                    // case, falls back to the machine's byte order.
                    bo = ByteOrder.MachineOrder;
                }
                return new DataType(de, bo);
            }
            catch
            {
                return DataType.Default;
            }
        }

        private static T ParseEnum<T>(string s, T def)
        {
            try
            {
                // Enum.Parse ignores case and also accepts numeric text such as "2". Any
                // exception, including one for null or unknown text, returns def.
                object o = Enum.Parse(typeof(T), s, true);
                return (T)o;
            }
            catch
            {
                return def;
            }
        }

        #region IImageHeader Members

        /* Get header field for given field descriptor hf     */
        public virtual HeaderValue this[HeaderField hf]
        {
            // Each case converts a property into a HeaderValue, with frame times in milliseconds
            // and half-life in seconds. This base switch has no case for Operator, Physician or
            // SystemDescription, so those fields return EmptyValue unless a subclass overrides the
            // indexer.
            get
            {
                switch (hf)
                {
                    case HeaderField.BedPositions:
                        return Dimensions.BedPositions;
                    case HeaderField.Columns:
                        return Dimensions.Columns;
                    case HeaderField.DataType:
                        return Datatype.ToString();
                    case HeaderField.DataUnit:
                        return Dataunit.UnitString;
                    case HeaderField.Dose:
                        return InjectedDose.Value;
                    case HeaderField.DoseUnit:
                        return InjectedDose.Unit.ToString();
                    case HeaderField.AcquisitionType:
                        return AcquisitionType.ToString();
                    case HeaderField.Facility:
                        return Facility;
                    case HeaderField.FrameDurations:
                        return FrameTimes.Durations.GetValues(TimeUnit.Millisecond);
                    case HeaderField.FrameStartTimes:
                        return FrameTimes.StartTimes.GetValues(TimeUnit.Millisecond);
                    case HeaderField.Frames:
                        return Dimensions.Frames;
                    case HeaderField.Gates:
                        return Dimensions.Gates;
                    case HeaderField.Halflife:
                        return Isotope.Halflife(TimeUnit.Second);
                    case HeaderField.ImagePosition:
                        return Origin.ToArray();
                    case HeaderField.InjectionTime:
                        return DoseStartTime;
                    case HeaderField.Isotope:
                        return Isotope.Name;
                    case HeaderField.Modality:
                        return Modality.ToString();
                    case HeaderField.PatientName:
                        return PatientInfo.Name.FullName;
                    case HeaderField.PatientSex:
                        return PatientInfo.Sex.ToString();
                    case HeaderField.PatientWeight:
                        return (float)PatientInfo.Weight;
                    case HeaderField.PatientHeight:
                        return (float)PatientInfo.Height;
                    case HeaderField.PatientBirthDate:
                        return PatientInfo.Birthday;
                    case HeaderField.PatientId:
                        return PatientInfo.Id;
                    case HeaderField.PatientOrientation:
                        return PatientOrientation.ToString();
                    case HeaderField.Planes:
                        return Dimensions.Planes;
                    case HeaderField.Radiopharma:
                        return Radiopharma;
                    case HeaderField.Rows:
                        return Dimensions.Rows;
                    case HeaderField.ScanStartTime:
                        return ScanStartTime;
                    case HeaderField.StudyDescription:
                        return StudyDescription;
                    case HeaderField.StudyStartTime:
                        return StudyStartTime;
                    case HeaderField.VoxelSize:
                        // Voxel and Point values are converted to a Vector first and then to a
                        // double array.
                        return (double[])(Vector)VoxelSize;
                    case HeaderField.ImageOrientationX:
                        return (double[])(Vector)XDirection;
                    case HeaderField.ImageOrientationY:
                        return (double[])(Vector)YDirection;
                    case HeaderField.ImageOrientationZ:
                        return (double[])(Vector)ZDirection;
                    default:
                        return HeaderValue.EmptyValue;
                }
            }
        }

        /* Get or set the spatial origin of the image (also called image position)  */
        public virtual Point Origin
        {
            // These base defaults are what a subclass reports for any property it does not
            // override; writes to such a property are lost.
            get { return new Point(); }
            set { }
        }

        /* Get or set the datatype of the image   */
        public virtual DataType Datatype
        {
            get { return DataType.Default; }
            set { }
        }

        /* Get or set the patient orientation of the image    */
        public virtual PatientOrientation PatientOrientation
        {
            get { return PatientOrientation.Radiological; }
            set { }
        }

        /* Get or set the acquisition type                    */
        public virtual AcquisitionType AcquisitionType
        {
            get { return AcquisitionType.Static; }
            set { }
        }

        /* Get or set the X orientation of the image          */
        public virtual Point XDirection
        {
            get { return new Point(1, 0, 0); }
            set { }
        }

        /* Get or set the Y orientation of the image          */
        public virtual Point YDirection
        {
            get { return new Point(0, 1, 0); }
            set { }
        }

        /* Get or set the Z orientation of the image          */
        public virtual Point ZDirection
        {
            get { return new Point(0, 0, 1); }
            set { }
        }

        /* Get or set the timing of the image frames          */
        public virtual IStartEndTimeSeries FrameTimes
        {
            // The default series is sized from this.Dimensions.Frames, so a subclass that
            // overrides only Dimensions still gets a series of matching length.
            get { return new StartEndTimeSeries(this.Dimensions.Frames, TimeUnit.Millisecond); }
            set { }
        }

        /* Get or set the matrix dimensions of the image      */
        public virtual Dimensions Dimensions
        {
            get { return new Dimensions(); }
            set { }
        }

        /* Get or set the injection time                      */
        public virtual DateTime DoseStartTime
        {
            get { return DefaultTime; }
            set { }
        }

        /* Get or set the injected dose                       */
        public virtual DataQuantity InjectedDose
        {
            // The default dose is zero, in megabecquerel.
            get { return new DataQuantity(0, DataUnit.MegaBecquerel); }
            set { }
        }

        /* Get or set the used radiopharmaceutical            */
        public virtual string Radiopharma
        {
            get { return String.Empty; }
            set { }
        }

        /* Get or set the isotope                             */
        public virtual Isotope Isotope
        {
            get { return Isotope.Unknown; }
            set { }
        }

        /* Get or set the patient info                        */
        public virtual PersonInfo PatientInfo
        {
            get { return new PersonInfo(); }
            set { }
        }

        /* Get or set the voxel size                          */
        public virtual Voxel VoxelSize
        {
            get { return new Voxel(); }
            set { }
        }

        /* Get or set the study description                  */
        public virtual string StudyDescription
        {
            get { return String.Empty; }
            set { }
        }

        /* Get or set the image dataunit                      */
        public virtual DataUnit Dataunit
        {
            get { return DataUnit.Unknown; }
            set { }
        }

        /* Get or set the image modality                      */
        public virtual ImageModality Modality
        {
            get { return ImageModality.Unknown; }
            set { }
        }

        /* Get or set the study starttime (image time)        */
        public virtual DateTime StudyStartTime
        {
            get { return DefaultTime; }
            set { }
        }

        /* Get or set the scan starttime                      */
        public virtual DateTime ScanStartTime
        {
            get { return DefaultTime; }
            set { }
        }

        /* Get or set the physician                           */
        public virtual PersonName Physician
        {
            get { return PersonName.Empty; }
            set { }
        }

        /* Get or set the operator                            */
        public virtual PersonName Operator
        {
            get { return PersonName.Empty; }
            set { }
        }

        /* Get or set the facility                            */
        public virtual string Facility
        {
            get { return String.Empty; }
            set { }
        }

        /* Get or set the scanner                             */
        public virtual string SystemDescription
        {
            get { return String.Empty; }
            set { }
        }

        public virtual IEnumerable<ImageCorrection> Corrections
        {
            get
            {
                // Returns an empty sequence, and the setter ignores its value.
                return new ImageCorrection[0];
            }
            set
            {
            }
        }

        #endregion

        #region ITreeNode Member

        private void CreateHeaderTree()
        {
            headerTree = new HeaderNode("Image header", null);
            // One child per HeaderField value in enum order, named after the enum member. Each
            // value comes from the indexer once, when the tree is built.
            foreach (HeaderField hf in Enum.GetValues(typeof(HeaderField)))
            {
                string name = Enum.GetName(typeof(HeaderField), hf);
                headerTree.Add(new HeaderNode(name, this[hf]));
            }
        }

        public IList<ITreeNode> Childs
        {
            get
            {
                // The tree is built on the first read and then reused, so later property changes
                // do not appear in Childs.
                if (headerTree == null)
                {
                    CreateHeaderTree();
                }
                return headerTree.Childs;
            }
        }

        public string Name
        {
            get { return "Image header"; }
        }

        public object Value
        {
            // The root node has no value of its own; the setter drops its input.
            get { return HeaderValue.EmptyValue; }
            set { }
        }

        #endregion
    }
}
