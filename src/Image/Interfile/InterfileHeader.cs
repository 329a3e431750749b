/*
 * Maps the generic ImageHeader properties onto Interfile key/value headers. One main header holds
 * study-wide keys such as matrix size, voxel size, patient and dose, while each frame has an
 * InterfileFrameHeader carrying its start time and duration, and the frame count is simply how
 * many of those there are. Reading collects every .hdr or .h33 file that matches a path and makes
 * one frame header per file, sorted; building from another ImageHeader makes empty frame headers
 * and copies values in. Getters fall back to defaults for absent keys, setters create keys through
 * GetOrAdd, and the whole set is also exposed as an ITreeNode tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ValleVik.Common;

namespace ValleVik.Image.Interfile
{
    internal class InterfileHeader : ImageHeader, ITreeNode
    {
        /// <summary>
        /// Indexed by frame; its length is the frame count that Dimensions reports.
        /// </summary>
        private InterfileFrameHeader[] frameHeaders;
        /// <summary>
        /// Shared main header; every frame header built here gets it as its second argument.
        /// </summary>
        private InterfileFullHeader baseHeader;
        /// <summary>
        /// Only set through CalibrationHeader; while null, Dataunit reads as Unknown.
        /// </summary>
        private InterfileCalibrationHeader calibrationHeader;

        /// <summary>
        /// Resizes the array of frameHeaders to the required length
        /// and fill in the gaps with new InterfileFrameHeader objects.
        /// </summary>
        /// <param name="frames">New number of frames</param>
        private void CreateFrameHeaders(int frames)
        {
            InterfileFrameHeader[] tmp = new InterfileFrameHeader[frames];
            int start = 0;
            if (frameHeaders != null)
            {
                Array.Copy(frameHeaders, tmp, frameHeaders.Length);
                start = frameHeaders.Length;
            }
            // Existing headers are kept; e.g. growing from 1 to 3 frames copies frame 0 and
            // creates frames 1 and 2, each built on the main header alone.
            for (int i = start; i < frames; ++i)
            {
                InterfileFrameHeader fh = new InterfileFrameHeader(this.baseHeader, this.baseHeader);
                fh.Frame = i;
                tmp[fh.Frame] = fh;
            }
            frameHeaders = tmp;
        }

        internal static List<FileInfo> FindHeaderFiles(string basePath)
        {
            FileInfo[] ff = FileUtils.FindMatchingFiles(basePath);
            List<FileInfo> l = new List<FileInfo>();

            foreach (FileInfo fi in ff)
            {
                // The suffix test is case-sensitive, so e.g. "scan.HDR" is not picked up.
                if (fi.Name.EndsWith(".hdr") || fi.Name.EndsWith(".h33"))
                {
                    l.Add(fi);
                }
            }
            return l;
        }

        #region public interface (connects to InterfileFile.cs)

        /// <summary>
        /// Create an Interfile Header from parameter. All failures are hard errors.
        /// If any encountered, an exception is thrown.
        /// </summary>
        /// <param name="basePath">Meta info for InterfileFile class</param>
        public InterfileHeader(string basePath)
        {
            List<FileInfo> files = FindHeaderFiles(basePath);
            if (files.Count == 0)
            {
                Logger.Log.Error(this, "No Interfile headers found for path " + basePath);
            }

            // The first file is read twice: once here as the shared main header and again in the
            // loop as its own frame.
            this.baseHeader = new InterfileFullHeader(files[0].FullName);

            List<InterfileFrameHeader> frameList = new List<InterfileFrameHeader>();
            foreach (FileInfo file in files)
            {
                // This local shadows the field: each file's own header is the frame's first
                // argument, with the shared main header from the first file as the second.
                InterfileFullHeader baseHeader = new InterfileFullHeader(file.FullName);
                frameList.Add(new InterfileFrameHeader(baseHeader, this.baseHeader));
            }
            // Array position follows InterfileFrameHeader's default comparison, not the order of
            // the file listing.
            frameList.Sort();
            frameHeaders = frameList.ToArray();
        } // InterfileHeader(string)

        public InterfileHeader(ImageHeader h)
        {
            this.baseHeader = new InterfileFullHeader();
            // Frame headers are made before values are copied, so there is one per frame of h.
            CreateFrameHeaders(h.Dimensions.Frames);
            this.CopyHeaderValues(h);
        } // InterfileHeader(ImageHeader)

        public InterfileCalibrationHeader CalibrationHeader
        {
            get { return calibrationHeader; }
            set { calibrationHeader = value; }
        }

        public InterfileFullHeader MainHeader
        {
            get { return this.baseHeader; }
            set { this.baseHeader = value; }
        }

        public InterfileFrameHeader GetFrameHeader(int f)
        {
            // f must lie in 0 to Frames - 1.
            return frameHeaders[f];
        } // GetFrameHeader()

        public IEnumerable<InterfileFrameHeader> FrameHeaders
        {
            get { return frameHeaders; }
        }

        #endregion // public interface

        #region Accessors for mandatory image header info

        public override DateTime StudyStartTime
        {
            get
            {
                // Date and time are separate keys: the date part of "!study date" plus the time of
                // day from "!study time".
                return baseHeader.GetDateTime("!study date") + baseHeader.GetDateTime("!study time").TimeOfDay;
            } // get
            set
            {
                // Written back in the same split form, day:month:year and 24-hour time.
                baseHeader.GetOrAdd("!study date").SetValue(value.ToString("dd:MM:yyyy"));
                baseHeader.GetOrAdd("!study time").SetValue(value.ToString("HH:mm:ss"));
            } // set
        }

        public override DataUnit Dataunit
        {
            get
            {
                // The unit comes only from the calibration header; the setter below ignores its
                // value.
                return calibrationHeader == null ? DataUnit.Unknown :
                    calibrationHeader.CalibrationFactor.Unit;
            } // get
            set
            {
                // not supported in Interfile
            } // set
        }

        public override PersonInfo PatientInfo
        {
            get
            {
                PersonName name = new PersonName(baseHeader.GetString("patient name", string.Empty));
                string id = baseHeader.GetString("patient id", string.Empty);
                DateTime dob = baseHeader.GetDateTime("patient dob");
                string sex = baseHeader.GetString("patient sex", string.Empty);

                Sex s;
                // Only the first letter counts, regardless of case: "F" or "female" read as
                // Female, "m..." as Male, anything else or a missing key as Unknown.
                if (sex.StartsWith("f", StringComparison.InvariantCultureIgnoreCase))
                    s = Sex.Female;
                else if (sex.StartsWith("m", StringComparison.InvariantCultureIgnoreCase))
                    s = Sex.Male;
                else
                    s = Sex.Unknown;

                return new PersonInfo(name, id, string.Empty, s, dob, 0, 0, string.Empty);
            } // get
            set
            {
                // Only name, id, birthday and sex are stored; the other PersonInfo fields read
                // back as empty or 0. Sex is written as its enum name, which the getter reads back
                // through its first letter.
                baseHeader.GetOrAdd("patient name").SetValue(value.Name.ToString());
                baseHeader.GetOrAdd("patient id").SetValue(value.Id);
                baseHeader.GetOrAdd("patient dob").SetValue(value.Birthday);
                baseHeader.GetOrAdd("patient sex").SetValue(value.Sex.ToString());
            } // set
        }

        public override Voxel VoxelSize
        {
            get
            {
                // Keys [1], [2] and [3] are the X, Y and Z sizes in mm; a missing key reads as 1
                // mm.
                double sizeX = baseHeader.GetFloat("scaling factor (mm/pixel) [1]", 1f);
                double sizeY = baseHeader.GetFloat("scaling factor (mm/pixel) [2]", 1f);
                double sizeZ = baseHeader.GetFloat("scaling factor (mm/pixel) [3]", 1f);
                return new Voxel(sizeX, sizeY, sizeZ);
            } // get
            set
            {
                baseHeader.GetOrAdd("scaling factor (mm/pixel) [1]").SetValue(value.SizeX);
                baseHeader.GetOrAdd("scaling factor (mm/pixel) [2]").SetValue(value.SizeY);
                baseHeader.GetOrAdd("scaling factor (mm/pixel) [3]").SetValue(value.SizeZ);
            } // set
        }

        public override Point Origin
        {
            get
            {
                // A missing origin reads as 0 mm on that axis.
                return new Point(baseHeader.GetFloat("origin (mm) [1]", 0f),
                    baseHeader.GetFloat("origin (mm) [2]", 0f), baseHeader.GetFloat("origin (mm) [3]", 0f));
            } // get
            set
            {
                baseHeader.GetOrAdd("origin (mm) [1]").SetValue(value.X);
                baseHeader.GetOrAdd("origin (mm) [2]").SetValue(value.Y);
                baseHeader.GetOrAdd("origin (mm) [3]").SetValue(value.Z);
            } // set
        }

        public override Isotope Isotope
        {
            get
            {
                // A missing key falls back to the name of Isotope.Unknown before parsing.
                return Isotope.Parse(baseHeader.GetString("isotope", Isotope.Unknown.Name));
            } // get

            set
            {
                baseHeader.GetOrAdd("isotope").SetValue(value.Name);
            } // set
        }

        public override IStartEndTimeSeries FrameTimes
        {
            get
            {
                // Each frame's start and duration are converted to seconds, in frame-header order.
                double[] starttimes = Array.ConvertAll<InterfileFrameHeader, double>(
                    frameHeaders, delegate(InterfileFrameHeader fh)
                    { return fh.StartTime.Convert(TimeUnit.Second); } );
                double[] durations = Array.ConvertAll<InterfileFrameHeader, double>(
                    frameHeaders, delegate(InterfileFrameHeader fh)
                    { return fh.Duration.Convert(TimeUnit.Second); } );
                return new StartEndTimeSeries(starttimes, durations, TimeUnit.Second, true);
            } // get
            set
            {
                double[] starttimes = value.StartTimes.GetValues(TimeUnit.Second);
                double[] durations = value.Durations.GetValues(TimeUnit.Second);
                // The given series needs at least one start and duration per frame header; extra
                // entries are ignored and the frame count does not change.
                for (int i = 0; i < frameHeaders.Length; ++i)
                {
                    frameHeaders[i].StartTime = new TimeQuantity(starttimes[i], TimeUnit.Second);
                    frameHeaders[i].Duration = new TimeQuantity(durations[i], TimeUnit.Second);
                }
            } // set
        }

        public override string Radiopharma
        {
            get
            {
                return baseHeader.GetString("radiopharmaceutical", string.Empty);
            } // get
            set
            {
                baseHeader.GetOrAdd("radiopharmaceutical").SetValue(value);
            } // set
        }

        public override Dimensions Dimensions
        {
            get
            {
                // Missing columns and rows read as 0 and missing planes as 1; frames are counted
                // from the frame headers, not read from a key.
                int x = baseHeader.GetInt("matrix size [1]", 0);
                int y = baseHeader.GetInt("matrix size [2]", 0);
                int z = baseHeader.GetInt("matrix size [3]", 1);
                int f = frameHeaders.Length;
                return new Dimensions(new int[] { x, y, z, f });
            } // get
            set
            {
                // Only columns, rows and planes are written; the frame count is fixed by the frame
                // headers.
                baseHeader.GetOrAdd("matrix size [1]").SetValue(value.Columns);
                baseHeader.GetOrAdd("matrix size [2]").SetValue(value.Rows);
                baseHeader.GetOrAdd("matrix size [3]").SetValue(value.Planes);
            } // set
        }

        public override DataType Datatype
        {
            get
            {
                string format = baseHeader.GetString("!number format", string.Empty).ToLowerInvariant();
                int bpp = baseHeader.GetInt("!number of bytes per pixel", 0);
                string en = baseHeader.GetString("imagedata byte order", string.Empty).ToLowerInvariant();

                ByteOrder bo;
                // Values are compared in lower case, e.g. "BIGENDIAN" or "big endian".
                if (en.Contains("big")) bo = ByteOrder.BigEndian;
                else if (en.Contains("little")) bo = ByteOrder.LittleEndian;
                else bo = ByteOrder.MachineOrder;

                DataEncoding de;

                // 2 bytes per pixel, and 4 bytes with an "integer" format, map to integer types.
                // Every other size, including 0 when the key is missing, is read as 32-bit float.
                switch (bpp)
                {
                    case 2:
                        de = (format.Contains("unsigned")) ? DataEncoding.UInt16Bits : DataEncoding.Int16Bits;
                        break;

                    case 4:
                        // E.g. "signed integer" gives Int32, "unsigned integer" UInt32, and
                        // "float" Float32.
                        de = !format.Contains("integer") ? DataEncoding.Float32Bits : (format.Contains("unsigned")) ? DataEncoding.UInt32Bits : DataEncoding.Int32Bits;
                        break;

                    default:
                        de = DataEncoding.Float32Bits;
                        break;
                }
                return new DataType(de, bo);
            } // get
            set
            {
                baseHeader.GetOrAdd("!number format").SetValue(
                    value.Encoding.IsSignedType ? "signed" : "unsigned");
                baseHeader.GetOrAdd("!number of bytes per pixel").SetValue(value.Encoding.BytesPerValue);
                // The enum name, e.g. "BigEndian", contains "big" in lower case and so reads back
                // through the getter.
                baseHeader.GetOrAdd("imagedata byte order").SetValue(value.ByteOrder.ToString());
            } // set
        }

        public override string Facility
        {
            get
            {
                return baseHeader.GetString("original institution", string.Empty);
            } // get
            set
            {
                baseHeader.GetOrAdd("original institution").SetValue(value);
            } // set
        }

        public override ImageModality Modality
        {
            get
            {
                string modality = baseHeader.GetString("!imaging modality", string.Empty).ToUpperInvariant();
                // This is a prefix match, regardless of case, so values like "PET/CT" map to the
                // first type whose prefix fits.
                if (modality.StartsWith("NUCMED"))
                    return ImageModality.NuclearMedicine;
                if (modality.StartsWith("CT"))
                    return ImageModality.ComputedTomography;
                if (modality.StartsWith("MR"))
                    return ImageModality.MagneticResonance;
                if (modality.StartsWith("SPECT"))
                    return ImageModality.SinglePhotonEmissionComputedTomography;
                if (modality.StartsWith("PET"))
                    return ImageModality.PositronEmissionTomography;
                return ImageModality.Unknown;
            } // get
            set
            {
                // A modality not listed writes an empty string, which the getter reads back as
                // Unknown.
                string mod = string.Empty;
                switch (value)
                {
                    case ImageModality.PositronEmissionTomography:
                        mod = "PET";
                        break;
                    case ImageModality.SinglePhotonEmissionComputedTomography:
                        mod = "SPECT";
                        break;
                    case ImageModality.NuclearMedicine:
                        mod = "NUCMED";
                        break;
                    case ImageModality.ComputedTomography:
                        mod = "CT";
                        break;
                    case ImageModality.MagneticResonance:
                        mod = "MR";
                        break;
                }
                baseHeader.GetOrAdd("!imaging modality").SetValue(mod);
            } // set
        }

        public override AcquisitionType AcquisitionType
        {
            get
            {
                // Only an unknown modality falls back to the frame count, e.g. 24 frames give
                // Dynamic and 1 gives Static; the setter below is ignored.
                switch (Modality)
                {
                    case ImageModality.PositronEmissionTomography:
                    case ImageModality.SinglePhotonEmissionComputedTomography:
                    case ImageModality.NuclearMedicine:
                        return AcquisitionType.Dynamic;
                    case ImageModality.ComputedTomography:
                    case ImageModality.MagneticResonance:
                        return AcquisitionType.Static;
                    default:
                        return Dimensions.Frames > 1 ? AcquisitionType.Dynamic : AcquisitionType.Static;
                }
            } // get
            set
            {
                // ignore
            } // set
        }

        public override DateTime DoseStartTime
        {
            get
            {
                // The key holds seconds after the study start; e.g. a study start of 10:00:00 with
                // 90 gives 10:01:30, and a missing key gives the study start itself.
                return StudyStartTime.AddSeconds(baseHeader.GetFloat("relative time of tracer injection", 0f));
            } // get
            set
            {
                // Depends on StudyStartTime, so the study start must be set before the dose start,
                // or the stored offset is wrong. An unset dose time is not stored (its offset would
                // not read back as a float) and reads as the study start.
                if (value != DefaultTime)
                    baseHeader.GetOrAdd("relative time of tracer injection").SetValue((value - StudyStartTime).TotalSeconds);
            } // set
        }

        public override string StudyDescription
        {
            get
            {
                return baseHeader.GetString("data description", string.Empty);
            } // get
            set
            {
                baseHeader.SetValue("data description", value);
            } // set
        }

        public override DataQuantity InjectedDose
        {
            get
            {
                // Two layouts are read: one combined entry with value and unit fields, or separate
                // "(value)" and "(unit)" keys.
                TextHeaderEntry dose = baseHeader.GetEntry("dosage strength");
                double val;
                string unit;
                if (dose != null)
                {
                    // With the combined entry, field 0 is the value and field 1 the unit.
                    val = dose.GetFloat(0);
                    unit = dose.GetString(1);
                }
                else
                {
                    val = baseHeader.GetFloat("dosage strength (value)", 0);
                    unit = baseHeader.GetString("dosage strength (unit)", string.Empty);
                }
                DataUnit du = DataUnit.Parse(unit);
                // A missing or unknown unit is taken to be MBq; a missing one parses as None.
                if (du == DataUnit.Unknown || du == DataUnit.None)
                {
                    du = DataUnit.MegaBecquerel;
                }
                return new DataQuantity(val, du);
            } // get
            set
            {
                double val;
                // A quantity convertible to MBq is stored in MBq; otherwise its bare value is
                // written, without its unit.
                if (Unit.AreConvertible(value.Unit, DataUnit.MegaBecquerel))
                {
                    val = value.Convert(DataUnit.MegaBecquerel);
                }
                else
                {
                    val = value.Value;
                }
                baseHeader.GetOrAdd("dosage strength").SetValue(val);
            } // set
        }

        public override string SystemDescription
        {
            get
            {
                return baseHeader.GetString("!originating system", string.Empty);
            } // get
            set
            {
                baseHeader.SetValue("!originating system", value);
            } // set
        }

        public override Point XDirection
        {
            get
            {
                // The axis signs depend only on whether the system description contains the given
                // text, regardless of case: with it they read +x, +y, -z, without it -x, -y, +z.
                // The direction setters are ignored.
                return SystemDescription.ToLowerInvariant().Contains("hrrt") ? new Point(1.0, 0.0, 0.0) : new Point(-1.0, 0.0, 0.0);
            } // get
            set { }
        }

        public override Point YDirection
        {
            get
            {
                return SystemDescription.ToLowerInvariant().Contains("hrrt") ? new Point(0.0, 1.0, 0.0) : new Point(0.0, -1.0, 0.0);
            } // get
            set { }
        }

        public override Point ZDirection
        {
            get
            {
                return SystemDescription.ToLowerInvariant().Contains("hrrt") ? new Point(0.0, 0.0, -1.0) : new Point(0.0, 0.0, 1.0);
            } // get
            set { }
        }

        #endregion // Accessors for mandatory image header info

        #region ITreeNode Members

        IList<ITreeNode> ITreeNode.Childs
        {
            get
            {
                // A new list is built on every call, main header first and then frame headers in
                // array order, so changes to it do not reach this header.
                List<ITreeNode> l = new List<ITreeNode>();
                l.Add(baseHeader);
                foreach (var fh in frameHeaders)
                {
                    l.Add(fh);
                }
                return l;
            }
        }

        string ITreeNode.Name
        {
            get { return string.Empty; }
        }

        object ITreeNode.Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        #endregion // ITreeNode-Members
    }
}
