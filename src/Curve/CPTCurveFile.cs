using System;
using System.Globalization;
using System.IO;
using ValleVik.Common;
using System.Collections.Generic;

namespace ValleVik.Curve
{
    /// <summary>
    /// Reads and writes region time-activity curve exports from an image viewer: a fixed 12-line
    /// "#" header, a "# Using ROI" line, then one row of 11 columns per frame.
    /// </summary>
    public class CPTCurveFile : CurveFile
    {
        private CPTHeader header;

        #region Constructors

        public CPTCurveFile()
            : base()
        {
            FileType = CurveFileType.CPT;
        }

        public CPTCurveFile(string filename)
        {
            this.filename = filename;
            FileType = CurveFileType.CPT;
        }
        public CPTHeader Header
        {
            get { return header; }
        }

        public struct CPTHeader
        {
            public string SoftwareDescription;
            public DateTime CreationTime;

            public string InitialFilename;
            public string AssociatedProjectFilename;
            public string ProjectSignature;

            public int DisplaySize;
            public int SamplingSize;
            public string Interpolation;             //Interpolation: Linear
            public string ZoomMethod;                //Zoom Method: Simple
            public int ROIWidth;
            public string ROIInterpolation;
            public string Units;

            // Used for write:
            public string ROIName;
        }

        #endregion

        #region File Input/Output

        /// <summary>
        /// Read the contents of Vinci CPT-file to current file object.
        /// Test implementation by rewriting file and comparing source files in comparision software.
        /// </summary>
        public override void ReadFile()
        {
            string[] lines = System.IO.File.ReadAllLines(filename);

            // The logger call does not stop the read. A shorter file still fails below, with an
            // index exception.
            if (lines.Length < 12)
                Logger.Log.Error(this, "Missing header information in Vinci CPT file");

            //	# Siemens HR Reconstruction version 10.0 (1.2005.07.12) Modified
            //	# created at Jan 15 2008 10:35:52
            //	# Display Size: 256
            //	# Sampling Size: 256
            //	# Interpolation: Linear
            //	# Zoom Method: Simple
            //	# ROI Width (+/- Planes): 0
            //	# Interpolation: Simple Average
            //	# Units: nci
            header.SoftwareDescription = lines[0].Trim().Remove(0, 1).Trim();
            // Skips the 13 characters of "# created at ". A failed parse leaves the default
            // DateTime.
            DateTime.TryParse(lines[1].Remove(0, 13), out header.CreationTime);
            header.InitialFilename = lines[2].Substring(lines[2].IndexOf(':') + 1).Trim().Trim('"');
            header.AssociatedProjectFilename = lines[3].Substring(lines[3].IndexOf(':') + 1).Trim().Trim('"');
            header.ProjectSignature = lines[4].Substring(lines[4].IndexOf(':') + 1).Trim('"', ' ');

            int.TryParse(lines[5].Substring(lines[5].IndexOf(':') + 1), out header.DisplaySize);
            int.TryParse(lines[6].Substring(lines[6].IndexOf(':') + 1), out header.SamplingSize);

            header.Interpolation = lines[7].Substring(lines[7].IndexOf(':') + 1).Trim();
            header.ZoomMethod = lines[8].Substring(lines[8].IndexOf(':') + 1).Trim();
            int.TryParse(lines[9].Substring(lines[9].IndexOf(':') + 1), out header.ROIWidth);
            header.ROIInterpolation = lines[10].Substring(lines[10].IndexOf(':') + 1).Trim();
            header.Units = lines[11].Substring(lines[11].IndexOf(':') + 1).Trim();

            // 13	# Using ROI "D1Single" (TRANSAXIAL), size: 1182 pixels (one slice)
            // or 
            // # Using ROI "MAC-085-C" (AXIAL), size: 480 pixels (one slice)
            // -> Plane and ROI naem is read.
            int lineNr = 11;
            bool useAxial = false;
            // Throws IndexOutOfRange if no "# Using ROI " line follows. CheckFormat relies on an
            // exception to reject such a file.
            while ( ! lines[++lineNr].StartsWith("# Using ROI "))
            {
            }

            // The plane is taken from the data rows only when this line is marked TRANSAXIAL.
            if ( lines[lineNr].Contains("TRANSAXIAL") )
                useAxial = true;

            //	# Using ROI "D1Single" (TRANSAXIAL), size: 1182 pixels (one slice)
            string[] split = lines[lineNr].Split('"');
            if( split.Length != 3 )
                Logger.Log.Error(this, "Invalid ROI name data at line " + (lineNr + 1));
            // The quoted ROI name is the middle part of a split on '"'. A name containing quotes
            // breaks this.
            header.ROIName = split[1].Trim();

            //	# ROI surface[mm²]: 5093.2053809063578, ROI volume[mm²]: 0.0

            //Frame Cut   ROI ID        ROI Avg    #pixels    ROI Total   %Stdev    Offset   Duration   ROI Surf.     ROI Vol.
            //                                    (screen)                          (sec)     (sec)      mmxmm       mmxmmxmm
            //   1	   1	  1.0141E-02	 1182	  1.1988E+01	25.09	   0.0		   9.0	 5093.2051E-02	0.000E+00
            //   2	   1	  4.9312E-02	 1182	  5.8288E+01	17.71	   9.0		   9.0	 5093.2051E-02	0.000E+00
            //   3	   1	  2.2690E-02	 1182	  2.6818E+01	18.41	   18.0	       2.0	 5093.2051E-02	0.000E+00

            curves = new RegionalTACTable(new TACTable(3));
            curves.SetUnit(header.Units);
            curves.Timetype = FrameTimeCell.FrameTimetype.START_END;
            (curves as RegionalTACTable).curveheader[0].secondaryName = "ROI Avg";
            (curves as RegionalTACTable).curveheader[1].secondaryName = "ROI Total";
            (curves as RegionalTACTable).curveheader[2].secondaryName = "ROI Stdev";

            int roiSize;
            // Pixel count between "size:" and "pixels"; for example " 1182 " parses as 1182.
            int.TryParse(split[2].Substring(split[2].IndexOf("size:") + 5, split[2].IndexOf("pixels") - (split[2].IndexOf("size:") + 5)), out roiSize);
            (curves as RegionalTACTable).curveheader[0].ROIsize = roiSize;
            (curves as RegionalTACTable).curveheader[1].ROIsize = roiSize;
            (curves as RegionalTACTable).curveheader[2].ROIsize = roiSize;

            // Find the first data line; its frame number may be padded with spaces.
            while ( ! lines[++lineNr].TrimStart().StartsWith("1"))
            {
            }

            bool processLine = true;

            System.IFormatProvider provider = System.Globalization.NumberFormatInfo.InvariantInfo;
            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float;


            for (; lineNr < lines.Length; lineNr++)
            {
                // Columns are frame, cut, ROI ID, average, pixels, total, %SD, offset, duration,
                // surface and volume.
                split = lines[lineNr].Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

                if (split.Length != 11)
                    Logger.Log.Error(this, "Invalid number of items in CPT TAC data in line " + (lineNr + 1) + ", should be 11");

                // Add value.
                double time, average, sd;
                // TryParse leaves 0 on failure, so bad cells become zeros and raise no error.
                double.TryParse(split[3], style, provider, out time);
                double.TryParse(split[5], style, provider, out average);
                double.TryParse(split[6], style, provider, out sd);
                curves.AddRow(new double[] { time, average, sd });

                double start, duration;
                double.TryParse(split[7], style, provider, out start);
                double.TryParse(split[8], style, provider, out duration);
                // Offset and duration are in seconds; the table keeps milliseconds, like the other readers.
                (curves as RegionalTACTable).SetTimeCell(curves.Rows - 1, new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END, start, start + duration) * 1000);

                // Plane information is the same on every row, so only the first data row is read
                // for it.
                if (processLine)
                { // Fill in additional ROI information into header.
                    if (useAxial)
                    {
                        (curves as RegionalTACTable).curveheader[0].plane = split[1].Trim();
                        (curves as RegionalTACTable).curveheader[1].plane = split[1].Trim();
                        (curves as RegionalTACTable).curveheader[2].plane = split[1].Trim();
                    }
                    processLine = false;
                }
            }
        }

        /// <summary>
        /// Write the contents of current CPT-file format object to text file.
        /// Test implementation by rewriting file and comparing source files in comparision software.
        /// </summary>
        public override void WriteFile()
        {
            // In some cases a lack of second TAC causes problems.
            if (curves.Columns < 3)
                Logger.Log.Error(this, "CPT format must have at least 3 TACs (Avg, Total, Std) to be written");

            // In some cases having NR_COUNT instead of START_END frame times causes problems.
            if (curves.GetTimeCell(0).type != FrameTimeCell.FrameTimetype.START_END)
                Logger.Log.Error(this, "CPT supports only start-end type of frame times");

            List<string> lines = new List<string>();
            lines.Add("# Written with " + ValleVik.Version.LibraryVersion);
            lines.Add("# created at " + DateTime.Now.ToString("MMM dd yyyy HH:mm:ss"));
            lines.Add("# ROI initially defined on file: \"" + header.InitialFilename + "\"");
            lines.Add("# associated project file: \"" + header.AssociatedProjectFilename + "\"");
            lines.Add("# project signature: \"" + header.ProjectSignature + "\"");
            lines.Add("# Display Size: " + header.DisplaySize);
            lines.Add("# Sampling Size: " + header.SamplingSize);
            lines.Add("# Interpolation: " + header.Interpolation);
            lines.Add("# Zoom Method: " + header.ZoomMethod);
            lines.Add("# ROI Width (+/- Planes): " + header.ROIWidth);
            lines.Add("# Interpolation: " + header.ROIInterpolation);
            lines.Add("# Units: " + curves.Unit.ToString().ToLowerInvariant());
            lines.Add("");
            // The plane is always written as TRANSAXIAL, whatever was read.
            lines.Add("# Using ROI \"" + header.ROIName + "\" (TRANSAXIAL), size: " + (curves as RegionalTACTable).curveheader[0].ROIsize + " pixels (one slice)");
            // The ROI size is written into the surface field.
            lines.Add("# ROI surface[mm" + '²' + "]: " + (curves as RegionalTACTable).curveheader[0].ROIsize + ", ROI volume[mm" + '²' + "]: 0.0");
            lines.Add("");
            lines.Add("Frame Cut   ROI ID        ROI Avg    #pixels    ROI Total   %Stdev    Offset   Duration   ROI Surf.     ROI Vol.");
            lines.Add("                                     (screen)                          (sec)     (sec)      mmxmm       mmxmmxmm");

            for (int i = 0; i < curves.Rows; i++)
            {
                //   1	   1	  1.0141E-02	 1182	  1.1988E+01	25.09	   0.0		   9.0	 5093.2051E-02	0.000E+00
                lines.Add((i + 1).ToString(format).PadRight(6) +                    // Frame
                    (curves as RegionalTACTable).curveheader[0].plane.PadRight(6) +                     // Plane?
                    "1".PadRight(13) +                                              // ROI
                    curves.GetTAC(0)[i].Value.ToString("E4", format).PadRight(13) +     // ROIAvg
                    (curves as RegionalTACTable).curveheader[0].ROIsize.ToString(format).PadRight(9) +     // #pixels
                    curves.GetTAC(1)[i].Value.ToString("E4", format).PadRight(14) +      // ROI Total	
                    curves.GetTAC(2)[i].Value.ToString("0.0", format).PadLeft(4) +  // %Stdev
                    (curves.GetTimeCell(i).start_time / 1000).ToString("0.0", format).PadLeft(11) +   // Offset (s)	
                    ((curves.GetTimeCell(i).end_time - curves.GetTimeCell(i).start_time) / 1000).ToString("0.0", format).PadLeft(10) +  // Duration (s)
                    0.0f.ToString("E4", format).PadLeft(14) +
                    0.0f.ToString("E4", format).PadLeft(14));
            }

            File.WriteAllLines(filename, lines.ToArray());
        }

        private static IFormatProvider format = System.Globalization.NumberFormatInfo.InvariantInfo;

        #endregion

        #region Overriden functions from CurveFile.

        /// <summary>
        /// Accepts a file only if it has a .cpt extension, in any case, and parses fully; any
        /// exception counts as "not this format".
        /// </summary>
        public static bool CheckFormat(string filename)
        {
            FileInfo info = new FileInfo(filename);

            if (String.Compare(info.Extension, ".cpt", true) != 0)
                return false;
            try
            {
                CPTCurveFile file = new CPTCurveFile();
                file.filename = filename;
                file.ReadFile();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
