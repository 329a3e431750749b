/*
 * Presents a MicroPET header, which is a main header plus one header per frame, through the
 * generic ImageHeader properties. Each getter reads named entries, mostly from the main header,
 * supplies a default when an entry is missing, and turns the stored codes into generic enums,
 * units and vectors; each setter does the reverse, creating entries with GetOrAdd. One constructor
 * reads the main header and then frame headers from the same TextReader, and the other builds
 * blank headers and copies the values of a generic header into them. Origin is computed from
 * Dimensions, VoxelSize and the subject_orientation entry, so those must already be right when
 * Origin is read or written. Through ITreeNode the raw headers can be browsed as a tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using ValleVik.Common;
using DataUnit = ValleVik.Common.DataUnit;

namespace ValleVik.Image.MicroPET
{
    /// <summary>
    /// Representation of a MicroPET image header.
    /// </summary>
    class MicroPETHeader : ImageHeader, INativeHeader, ITreeNode
    {
        /// <summary>
        /// Holds the study-level entries; every property except FrameTimes reads and writes here.
        /// </summary>
        private MicroPETMainHeader mainHeader;
        /// <summary>
        /// One header per frame. FrameTimes and GetFrameHeader use list position as the frame
        /// index, so the order of this list is the frame order.
        /// </summary>
        private List<MicroPETFrameHeader> subHeaders;
        /// <summary>
        /// Maps a stored data type code to an encoding; Sun and Intel variants map to the same
        /// encoding, in big-endian and little-endian byte order.
        /// </summary>
        private static DataType ResolveDataType(MicroPETDataType dt)
        {
            DataEncoding resolvedDE;
            // Little-endian unless one of the Sun cases below switches it to big-endian.
            ByteOrder bo = ByteOrder.LittleEndian;
            switch (dt)
			{
			    case MicroPETDataType.Byte:
                    resolvedDE = DataEncoding.UInt8Bits;
                    break;
                case MicroPETDataType.Intel2ByteInt:
                    resolvedDE = DataEncoding.Int16Bits;
                    break;
                case MicroPETDataType.Intel4ByteInt:
                    resolvedDE = DataEncoding.Int32Bits;
                    break;
                case MicroPETDataType.Intel4ByteFloat:
                    resolvedDE = DataEncoding.Float32Bits;
                    break;
                case MicroPETDataType.Sun2ByteInt:
                    resolvedDE = DataEncoding.Int16Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                case MicroPETDataType.Sun4ByteInt:
                    resolvedDE = DataEncoding.Int32Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                case MicroPETDataType.Sun4ByteFloat:
                    resolvedDE = DataEncoding.Float32Bits;
                    bo = ByteOrder.BigEndian;
                    break;
                // Any code not listed falls back to unsigned 8-bit, little-endian, so an
                // unrecognised data_type is read as bytes rather than causing an error. For
                // example, Sun4ByteFloat resolves to Float32Bits in big-endian order.
                default:
                    resolvedDE = DataEncoding.UInt8Bits;
                    break;
            }
            return new DataType(resolvedDE, bo);
        }
        /// <summary>
        /// The reverse mapping only ever yields Intel (little-endian) codes, and signed and
        /// unsigned types of the same width share a code. A UInt16Bits image is therefore written
        /// as Intel2ByteInt and is read back as Int16Bits. Any other encoding becomes
        /// MicroPETDataType.Unknown.
        /// </summary>
        private static MicroPETDataType ResolveDataType(DataEncoding dt)
        {
            switch ((DataEncoding.SupportedTypes)dt)
            {
                case DataEncoding.SupportedTypes.Int8Bits:
                case DataEncoding.SupportedTypes.UInt8Bits:
                    return MicroPETDataType.Byte;
                case DataEncoding.SupportedTypes.Int16Bits:
                case DataEncoding.SupportedTypes.UInt16Bits:
                    return MicroPETDataType.Intel2ByteInt;
                case DataEncoding.SupportedTypes.Int32Bits:
                case DataEncoding.SupportedTypes.UInt32Bits:
                    return MicroPETDataType.Intel4ByteInt;
                case DataEncoding.SupportedTypes.Float32Bits:
                    return MicroPETDataType.Intel4ByteFloat;
                default:
                    return MicroPETDataType.Unknown;
            }
        }
        /// <summary>
        /// Builds a header from a generic one: one frame header, holding its frame number, is
        /// created per frame before copying, so the FrameTimes setter has entries to fill.
        /// </summary>
        public MicroPETHeader(ImageHeader h)
        {
            this.mainHeader = new MicroPETMainHeader();
            this.subHeaders = new List<MicroPETFrameHeader>();
            // One frame header per frame of the source. With zero frames the list stays empty, and
            // the FrameTimes setter then writes nothing.
            for (int f = 0; f < h.Dimensions.Frames; ++f)
            {
                MicroPETFrameHeader fh = new MicroPETFrameHeader();
                // Frame numbers start at 0.
                fh.SetValue("frame", f);
                this.subHeaders.Add(fh);
            }
            // The entries MicroPETFile.CheckFormat looks for.
            this.mainHeader.SetValue("version", "001.830");
            // These calls only make sure the entries exist; no value is given to them here.
            this.mainHeader.GetOrAdd("manufacturer");
            this.mainHeader.GetOrAdd("model");
            this.CopyHeaderValues(h);
            // The origin's offsets depend on the voxel size, which is copied after it.
            this.Origin = h.Origin;
        }
        public MicroPETHeader(TextReader tr)
            
        {
            // The main header is read first. Each frame header then continues from the point in
            // the same reader where the previous one stopped.
            this.mainHeader = new MicroPETMainHeader(tr);
            this.subHeaders = new List<MicroPETFrameHeader>();
            // Reading stops at the first empty frame header, and that empty header is not kept.
            for (MicroPETFrameHeader frameHeader = new MicroPETFrameHeader(tr); !frameHeader.IsEmpty; frameHeader = new MicroPETFrameHeader(tr))
            {
                this.subHeaders.Add(frameHeader);
            }
            // Sorted with the frame headers' own ordering, because the list position is used later
            // as the frame index.
            this.subHeaders.Sort();
        }

        public MicroPETMainHeader MainHeader { get { return mainHeader; } }
        /// <summary>
        /// The argument is a position in the sorted list, not the value of a "frame" entry. An
        /// index out of range throws, as List indexing does.
        /// </summary>
        public MicroPETFrameHeader GetFrameHeader(int i)
        {
            return subHeaders[i];

        }
        public override AcquisitionType AcquisitionType
        {
            get
            {
                // A missing entry reads as 0, and every mode other than Dynamic is reported as
                // Static.
                MicroPETAcquisitionMode mode = (MicroPETAcquisitionMode)this.mainHeader.GetInt("acquisition_mode", 0);
                if (mode == MicroPETAcquisitionMode.Dynamic)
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
                // Every non-dynamic type is stored as the Normal code, so reading it back gives
                // Static.
                TextHeaderEntry acquisitionMode = this.mainHeader.GetOrAdd("acquisition_mode");
                if (value == AcquisitionType.Dynamic)
                {
                    acquisitionMode.SetValues((int)MicroPETAcquisitionMode.Dynamic);
                }
                else
                {
                    acquisitionMode.SetValues((int)MicroPETAcquisitionMode.Normal);
                }
            }
        }
        public override ValleVik.Common.DataUnit Dataunit
        {
            get
            {
                // A missing entry reads as code 0. Ccts and any unlisted code give an unknown
                // unit.
                MicroPETCalibrationUnits calibrationUnit = (MicroPETCalibrationUnits)this.mainHeader.GetInt("calibration_units", 0);
                switch (calibrationUnit)
                {
                    case MicroPETCalibrationUnits.Bqcc:
                        return DataUnit.BecquerelsPerMillilitre;
                    case MicroPETCalibrationUnits.nCicc:
                        // One nCi is 1E-6 mCi, so nCi/ml is built as mCi/ml scaled by that factor.
                        return new DataUnit(DataUnit.MilliCuriePerMillilitre, 1E-6, "nCi/ml");
                    case MicroPETCalibrationUnits.Ccts:
                    default:
                        return DataUnit.Unknown;
                }
            }
            // A unit convertible to Bq/ml is stored as code 2 (Bq/cc), and MicroPETFile.WriteHeader
            // converts the values to it; any other unit as code 0.
            set
            {
                this.mainHeader.SetValue("calibration_units", Unit.AreConvertible(value, DataUnit.BecquerelsPerMillilitre) ? 2 : 0);
            }
        }
        public override DataQuantity InjectedDose
        {
            get
            {
                // The raw dose value is paired with the unit its code names. A missing dose reads
                // as 0, and a missing unit code reads as 0, which falls to the default case.
                MicroPETRadioactivityUnits radUnits = (MicroPETRadioactivityUnits)this.mainHeader.GetInt("dose_units", 0);
                float value = this.mainHeader.GetFloat("dose", 0);

                switch (radUnits)
                {
                    case MicroPETRadioactivityUnits.MBq:
                        return new DataQuantity(value, DataUnit.MegaBecquerel);
                    case MicroPETRadioactivityUnits.mCi:
                        return new DataQuantity(value, DataUnit.MilliCurie);
                    case MicroPETRadioactivityUnits.Counts:
                    default:
                        return new DataQuantity(value, DataUnit.Unknown);
                }
            }
            // Doses convertible to MBq are stored in MBq with unit code 2; anything else keeps its
            // raw value with unit code 0. "dose" goes first, as a look-up of "dose" would find
            // "dose_units" before it.
            set
            {
                TextHeaderEntry dose = this.mainHeader.GetOrAdd("dose");
                TextHeaderEntry dose_unit = this.mainHeader.GetOrAdd("dose_units");
                if (Unit.AreConvertible(value.Unit, DataUnit.MegaBecquerel))
                {
                    dose_unit.SetValues(2);
                    // For example, a dose of 1 mCi is stored as 37 with unit code 2.
                    dose.SetValues(value.Convert(DataUnit.MegaBecquerel));
                }
                else
                {
                    dose_unit.SetValues(0);
                    dose.SetValues(value.Value);
                }
            }
        }
        public override Voxel VoxelSize
        {
            get
            {
                // Each missing size reads as 1, and Origin then uses 1 for its half-extent
                // arithmetic.
                float x = this.mainHeader.GetFloat("pixel_size_x", 1);
                float y = this.mainHeader.GetFloat("pixel_size_y", 1);
                float z = this.mainHeader.GetFloat("pixel_size_z", 1);
                return new Voxel(x, y, z);
            }
            set
            {
                this.mainHeader.GetOrAdd("pixel_size_x").SetValues(value.SizeX);
                this.mainHeader.GetOrAdd("pixel_size_y").SetValues(value.SizeY);
                this.mainHeader.GetOrAdd("pixel_size_z").SetValues(value.SizeZ);
            }
        }
        public override string Radiopharma
        {
            get
            {
                // The name comes from the isotope entries that Isotope reads, not from an entry of
                // its own.
                return Isotope.Name;
            }
            set
            {
            }
        }
        public override DataType Datatype
        {
            get
            {
                // A missing entry reads as code 0 and goes through the same mapping as any other
                // code.
                MicroPETDataType dt = (MicroPETDataType)this.mainHeader.GetInt("data_type", 0);
                return ResolveDataType(dt);
            }
            set
            {
                TextHeaderEntry entry = this.mainHeader.GetOrAdd("data_type");
                // Only the encoding is stored; the byte order of value plays no part in the code
                // written.
                entry.SetValues((int)ResolveDataType(value.Encoding));
            }
        }
        public override IStartEndTimeSeries FrameTimes
        {
            get
            {
                // The array size follows the number of frame headers, not the time_frames entry.
                double[] durations = new double[subHeaders.Count];
                double[] starts = new double[subHeaders.Count];
                for (int i = 0; i < subHeaders.Count; ++i)
                {
                    // Missing start or duration entries read as 0 seconds.
                    starts[i] = subHeaders[i].GetFloat("frame_start", 0);
                    durations[i] = subHeaders[i].GetFloat("frame_duration", 0);
                }
                return new StartEndTimeSeries(starts, durations, TimeUnit.Second, true);
            }
            set
            {
                // Writes one start and one duration for each existing frame header, by position.
                // value must hold at least that many frames, and any extra frames are ignored.
                for (int i = 0; i < subHeaders.Count; ++i)
                {
                    double[] starts = value.StartTimes.GetValues(TimeUnit.Second);
                    double[] durs = value.Durations.GetValues(TimeUnit.Second);
                    subHeaders[i].SetValue("frame_start", starts[i]);
                    subHeaders[i].SetValue("frame_duration", durs[i]);
                }
            }
        }
        public override ImageModality Modality
        {
            get
            {
                // A missing entry reads as -1. That code, and any other code besides CT, PET or
                // SPECT, gives Unknown.
                MicroPETScannerModality smod = (MicroPETScannerModality)this.mainHeader.GetInt("modality", -1);
                switch (smod)
                {
                    case MicroPETScannerModality.CT:
                        return ImageModality.ComputedTomography;
                    case MicroPETScannerModality.PET:
                        return ImageModality.PositronEmissionTomography;
                    case MicroPETScannerModality.SPECT:
                        return ImageModality.SinglePhotonEmissionComputedTomography;
                    default:
                        return ImageModality.Unknown;                    
                }
            }
            set
            {
                ImageModality iMod = value;
                MicroPETScannerModality smod;
                switch (iMod)
                {

                    case ImageModality.ComputedTomography:
                        smod = MicroPETScannerModality.CT;
                        break;
                    case ImageModality.PositronEmissionTomography:
                        smod = MicroPETScannerModality.PET;
                        break;
                    case ImageModality.SinglePhotonEmissionComputedTomography:
                        smod = MicroPETScannerModality.SPECT;
                        break;
                    default:
                        smod = MicroPETScannerModality.Unknown;
                        break;
                }
                // The code is stored as an integer, the same form the getter reads.
                this.mainHeader.GetOrAdd("modality").SetValues((int)smod);
            }
        }
        public override PersonInfo PatientInfo
        {
            get
            {
                DateTime Birthdate = this.mainHeader.GetDateTime("subject_date_of_birth");
                string SubjectID = this.mainHeader.GetString("subject_identifier", string.Empty);
                float SubjectLength = this.mainHeader.GetFloat("subject_length", 0);
                int SubjectLengthUnit = this.mainHeader.GetInt("subject_length_units", 0);
                // The stored code's enum name is parsed as a DataUnit, and a name that does not
                // parse falls back to metres. The length is then converted to metres and the
                // weight to kilograms.
                DataUnit SubjectLengthDataUnit = DataUnit.Parse(((MicroPETLengthUnit)SubjectLengthUnit).ToString());
                if (SubjectLengthDataUnit == DataUnit.Unknown)
                {
                    SubjectLengthDataUnit = DataUnit.Metre;
                }
                float SubjectWeight = this.mainHeader.GetFloat("subject_weight", 0);
                int SubjectWeightUnit = this.mainHeader.GetInt("subject_weight_units", 0);
                DataUnit SubjectWeightDataUnit = DataUnit.Parse(((MicroPETWeightUnit)SubjectWeightUnit).ToString());
                if (SubjectWeightDataUnit == DataUnit.Unknown)
                {
                    SubjectWeightDataUnit = DataUnit.Kilogram;
                }
                string SubjectSex = this.mainHeader.GetString("subject_sex", string.Empty);
                Sex subSex;
                // Sex is decided by the first letter, ignoring case. "M..." gives Male, "F..."
                // gives Female, and anything else, including an empty entry, gives Unknown. The
                // setter stores Sex.ToString(), so names that start with M or F read back as the
                // same value.
                if (SubjectSex.StartsWith("m", StringComparison.InvariantCultureIgnoreCase))
                {
                    subSex = Sex.Male;
                }
                else if (SubjectSex.StartsWith("f", StringComparison.InvariantCultureIgnoreCase))
                {
                    subSex = Sex.Female;
                }
                else
                {
                    subSex = Sex.Unknown;
                }
                // The subject's name and the other two string fields are left empty, as the header
                // holds no data for them here.
                return new PersonInfo(PersonName.Empty, SubjectID,
                    string.Empty, subSex, Birthdate, Unit.ConvertValue(SubjectLengthDataUnit, DataUnit.Metre, SubjectLength, SubjectLength), Unit.ConvertValue(SubjectWeightDataUnit, DataUnit.Kilogram, SubjectWeight, SubjectWeight), string.Empty);
            }
            // Height is written in millimetres and weight in kilograms, with the unit codes the
            // getter reads.
            set
            {
                mainHeader.GetOrAdd("subject_identifier").SetValue(value.Id);
                mainHeader.GetOrAdd("subject_date_of_birth").SetValue(value.Birthday);
                // Height is taken in metres and stored in millimetres. For example, 0.25 is stored
                // as 250.
                mainHeader.GetOrAdd("subject_length").SetValue(value.Height * 1000);
                mainHeader.GetOrAdd("subject_length_units").SetValue((int)MicroPETLengthUnit.Millimeter);
                mainHeader.GetOrAdd("subject_weight").SetValue(value.Weight);
                mainHeader.GetOrAdd("subject_weight_units").SetValue((int)MicroPETWeightUnit.Kilogram);
                mainHeader.GetOrAdd("subject_sex").SetValue(value.Sex.ToString());
                    
            }
        }
        public override Isotope Isotope
        {
            get
            {
                // A missing half-life reads as 0 seconds, a missing name as the unknown isotope's
                // name, and a missing branching fraction as 1.
                TimeQuantity halfLife = new TimeQuantity(this.mainHeader.GetFloat("isotope_half_life", 0), TimeUnit.Second);
                string isotopeName = this.mainHeader.GetString("isotope", Isotope.Unknown.Name);
                float branchingFraction = this.mainHeader.GetFloat("isotope_branching_fraction", 1);
                return new Isotope(isotopeName, halfLife, branchingFraction);
            }
            set
            {
                this.mainHeader.GetOrAdd("isotope").SetValue(value.Name);
                // Half-life is stored in seconds, matching the unit the getter assumes.
                this.mainHeader.GetOrAdd("isotope_half_life").SetValue(value.HalfLife.Convert(TimeUnit.Second));
                this.mainHeader.GetOrAdd("isotope_branching_fraction").SetValue(value.BranchingFactor);
            }
        }
        public override DateTime StudyStartTime
        {
            get
            {
                return this.mainHeader.GetDateTime("scan_time");
            }
            set
            {
                this.mainHeader.GetOrAdd("scan_time").SetValue(value);
            }
        }
        public override DateTime DoseStartTime
        {
            get
            {
                return this.mainHeader.GetDateTime("injection_time");
            }
            set
            {
                this.mainHeader.GetOrAdd("injection_time").SetValue(value);
            }
        }
        public override Dimensions Dimensions
        {
            get
            {
                // Missing x, y or z dimensions read as 0, and missing time_frames reads as 1.
                return new Dimensions(this.mainHeader.GetInt("x_dimension", 0),
                    this.mainHeader.GetInt("y_dimension", 0),
                    this.mainHeader.GetInt("z_dimension", 0),
                    this.mainHeader.GetInt("time_frames", 1)
                    );
            }
            set
            {
                mainHeader.GetOrAdd("x_dimension").SetValue(value.Columns);
                mainHeader.GetOrAdd("y_dimension").SetValue(value.Rows);
                mainHeader.GetOrAdd("z_dimension").SetValue(value.Planes);
                mainHeader.GetOrAdd("time_frames").SetValue(value.Frames);
                // total_frames counts gates times frames, so 2 gates and 10 frames store 20. The
                // getter does not read this entry.
                mainHeader.GetOrAdd("total_frames").SetValue(value.Gates * value.Frames);
            }
        }
        public override string StudyDescription
        {
            get
            {
                return this.mainHeader.GetString("study_identifier", string.Empty);
            }
            set
            {
                this.mainHeader.GetOrAdd("study_identifier").SetValue(value);
            }
        }
        public override string ToString()
        {
            // The main header's text comes first, then each frame header's text on its own line,
            // in list order.
            StringBuilder strb = new StringBuilder();
            strb.AppendLine(this.mainHeader.ToString());
            foreach (MicroPETFrameHeader h in this.subHeaders)
            {
                strb.AppendLine(h.ToString());
            }
            return strb.ToString();
        }
        public override string Facility
        {
            get
            {
                return this.mainHeader.GetString("institution", string.Empty);
            }
            set
            {
                this.mainHeader.GetOrAdd("institution").SetValue(value);
            }
        }
        public override PersonName Operator
        {
            get
            {
                // The stored text is converted to a PersonName by cast. Operator and Physician
                // read and write their entries only as plain strings.
                return (PersonName)this.mainHeader.GetString("operator", string.Empty);
            }
            set
            {
                this.mainHeader.GetOrAdd("operator").SetValue((string)value);
            }
        }
        public override PersonName Physician
        {
            get
            {
                return (PersonName)this.mainHeader.GetString("investigator", string.Empty);
            }
            set
            {
                this.mainHeader.GetOrAdd("investigator").SetValue((string)value);
            }
        }
        public override Point XDirection
        {
            get
            {
                // The image x axis comes from the stored orientation code. Head-first prone and
                // feet-first supine flip x, the left and right orientations swap it with y, and a
                // missing entry or any other code gives +x.
                MicroPETOrientation val = (MicroPETOrientation)mainHeader.GetInt("subject_orientation", 0);
                switch (val)
                {
                    case MicroPETOrientation.HeadeFirstProne:
                    case MicroPETOrientation.FeetFirstSupine:
                        return new Point(-1, 0, 0);
                    case MicroPETOrientation.FeetFirstRight:
                    case MicroPETOrientation.HeadFirstRight:
                        return new Point(0, 1, 0);
                    case MicroPETOrientation.FeetFirstLeft:
                    case MicroPETOrientation.HeadFirstLeft:
                        return new Point(0, -1, 0);
                    default:
                        return new Point(1, 0, 0);
                }
            }
            set
            {
                // Setters only pass the value to the base class. These getters keep computing from
                // subject_orientation, so assigning a direction does not change what is read back
                // here.
                base.XDirection = value;
            }
        }
        public override Point YDirection
        {
            get
            {
                MicroPETOrientation val = (MicroPETOrientation)mainHeader.GetInt("subject_orientation", 0);
                switch (val)
                {
                    case MicroPETOrientation.FeetFirstProne:
                    case MicroPETOrientation.HeadeFirstProne:
                        return new Point(0, -1, 0);
                    case MicroPETOrientation.FeetFirstRight:
                    case MicroPETOrientation.HeadFirstLeft:
                        return new Point(1, 0, 0);
                    case MicroPETOrientation.HeadFirstRight:
                    case MicroPETOrientation.FeetFirstLeft:
                        return new Point(-1, 0, 0);
                    default:
                        return new Point(0, 1, 0);
                }
            }
            set
            {
                base.YDirection = value;
            }
        }
        public override Point ZDirection
        {
            get
            {
                MicroPETOrientation val = (MicroPETOrientation)mainHeader.GetInt("subject_orientation", 0);
                switch (val)
                {
                    case MicroPETOrientation.FeetFirstProne:
                    case MicroPETOrientation.FeetFirstSupine:
                    case MicroPETOrientation.FeetFirstRight:
                    case MicroPETOrientation.FeetFirstLeft:
                        // Every feet-first orientation reverses the z axis; all other codes give
                        // +z.
                        return new Point(0, 0, -1);
                    default:
                        return new Point(0, 0, 1);
                }
            }
            set
            {
                base.ZDirection = value;
            }
        }

        /// <remarks>
        /// According to this convention images are oriented according to the patient's left side being positive x,
        /// the patient's anterior side being positive y (in the transverse plane), the patient's superior side being positive
        /// in the image lattice (vertical axis). This is <see cref="ImageHeader.SubjectCoordinateSystem">RAI</see>.
        /// The  units are given in millimetres.
        /// </remarks>
        public override Point Origin
        {
            get
            {
                // Offsets are stored in centimetres and used here in millimetres, so a stored
                // value of 1.5 becomes 15.
                double XOffs = Unit.ConvertValue(DataUnit.Centimetre, DataUnit.Millimetre, mainHeader.GetFloat("x_offset", 0));
                double YOffs = Unit.ConvertValue(DataUnit.Centimetre, DataUnit.Millimetre, mainHeader.GetFloat("y_offset", 0));
                double ZOffs = Unit.ConvertValue(DataUnit.Centimetre, DataUnit.Millimetre, mainHeader.GetFloat("z_offset", 0));
                // Each offset is shifted back by half the volume's extent on that axis. For
                // example, 128 columns of 0.4 mm give 25.6, so an x_offset of 0 yields -25.6.
                XOffs -= Dimensions.Columns * VoxelSize.SizeX / 2;
                YOffs -= Dimensions.Rows * VoxelSize.SizeY / 2;
                ZOffs -= Dimensions.Planes * VoxelSize.SizeZ / 2;
                // Each offset runs along its orientation-derived axis, and the three vectors are
                // summed to give a point in subject coordinates.
                return XDirection * XOffs + YDirection * YOffs + ZDirection * ZOffs;
            }
            set
            {

                // Inverts the getter. The point is projected onto each direction vector, half the
                // extent is added back, and the result is converted from millimetres to
                // centimetres. Because Dimensions, VoxelSize and the orientation are read at this
                // moment, they must be set first. For example, x = -25.6 with XDirection (1,0,0),
                // 128 columns and 0.4 mm voxels gives 0 cm.
                double XOffset = Vector.Dot(value, this.XDirection);
                double YOffset = Vector.Dot(value, this.YDirection);
                double ZOffset = Vector.Dot(value, this.ZDirection);
                XOffset += Dimensions.Columns * VoxelSize.SizeX / 2;
                YOffset += Dimensions.Rows * VoxelSize.SizeY / 2;
                ZOffset += Dimensions.Planes * VoxelSize.SizeZ / 2;
                mainHeader.GetOrAdd("x_offset").SetValue(Unit.ConvertValue(DataUnit.Millimetre, DataUnit.Centimetre, XOffset));
                mainHeader.GetOrAdd("y_offset").SetValue(Unit.ConvertValue(DataUnit.Millimetre, DataUnit.Centimetre, YOffset));
                mainHeader.GetOrAdd("z_offset").SetValue(Unit.ConvertValue(DataUnit.Millimetre, DataUnit.Centimetre, ZOffset));
            }
        }
        public override IEnumerable<ImageCorrection> Corrections
        {
            get
            {
                List<ImageCorrection> corrections = new List<ImageCorrection>();
                // The first correction is the reciprocal of the branching fraction, which defaults
                // to 1. A stored 0 makes the factor infinite.
                double corrfactor = mainHeader.GetFloat("isotope_branching_fraction", 1);
                corrections.Add(new ImageCorrection(ImageCorrection.CorrectionType.None, 1 / corrfactor, false));
                corrfactor = mainHeader.GetFloat("calibration_factor", 1);
                corrections.Add(new ImageCorrection(ImageCorrection.CorrectionType.Calibration, corrfactor, false));
                corrfactor = mainHeader.GetFloat("injection_decay_correction", 1);
                corrections.Add(new ImageCorrection(ImageCorrection.CorrectionType.InjectionDecay, corrfactor, false));
                corrfactor = mainHeader.GetFloat("decay_correction", 1);
                // Only the decay and dead-time corrections pass true; the other three pass false.
                // Each missing factor defaults to 1.
                corrections.Add(new ImageCorrection(ImageCorrection.CorrectionType.Decay, corrfactor, true));
                corrfactor = mainHeader.GetFloat("deadtime_correction", 1);
                corrections.Add(new ImageCorrection(ImageCorrection.CorrectionType.DeadTime, corrfactor, true));
                return corrections;
            }
            set
            {
                throw new NotImplementedException("Setting image corrections not implemented");
            }
        }
        #region INativeHeader Members

        /// <summary>
        /// This object serves as its own native header tree, with the children listed below.
        /// </summary>
        public ITreeNode NativeHeaders { get { return this; } }
        #endregion

        #region ITreeNode Members

        IList<ITreeNode> ITreeNode.Childs
        {
            get {
                // The main header comes first, followed by the frame headers in their sorted
                // order.
                List<ITreeNode> childs = new List<ITreeNode>();
                childs.Add(mainHeader);
                childs.AddRange(subHeaders.Cast<MicroPETFrameHeader, ITreeNode>());
                return childs; }
        }

        string ITreeNode.Name
        {
            get { return "MicroPET Header"; }
        }

        object ITreeNode.Value
        {
            // The root node carries no value of its own, and assignments to it are ignored.
            get { return null; }
            set { }
        }
        #endregion
    }
}
