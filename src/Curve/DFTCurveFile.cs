using System;
using System.Text;
using System.IO;
using System.Globalization;
using ValleVik.Common;
using static ValleVik.Common.Logger;


namespace ValleVik.Curve {

    /// <summary>
    /// DFTCurveFile enables reading and writing of curves in the DFT text file  format.
    /// </summary>
    /// A single DFT-file can contain more than one set of timeactivity data. 
    /// Each column of independend values represent a different region/tissue. 
    /// What each collumn represents, is described in the headerpart of a DFT-file.
    /// The table containing the data is stored in a TACTable.
    /// 
    /// <b>Formatting:</b>
    /// The data is formatted as follows:
    ///      FRAME TIME            reg1                reg2           ...        regN
    /// 	xxx.x  ...  yyy.y     xxxx.xx ##########  xxxx.xx ########## xxxx.xx ##########
    /// 	xxx.x  ...  yyy.y     xxxx.xx ##########  xxxx.xx ########## xxxx.xx ##########
    ///
    /// Time can be represented either by a start and a stoptime, or as a middle time.
    /// Values can optionally be left out.

    /// <b>Sample file:</b><br/>
    /// <pre>
    /// DFT topsy turvy
    ///    Time       16 muscle          12 liver     10 kidney TOTAL RMU+LMU        19 spleen
    ///    12.80      3.4986e-01     1.3246e+00     1.8979e+00     2.9587e+00     4.5862e+00
    ///    24.80      1.2616e+00     6.3637e-01     8.3312e-01     1.8667e+00     1.2426e+00
    ///    36.80      1.2933e+00     4.2240e-01     4.7148e-01     1.1555e+00     7.3090e-01
    ///    48.80      1.1781e+00     3.2541e-01     2.9862e-01     7.7121e-01     4.8358e-01
    ///    60.80      1.0253e+00     2.6663e-01     1.9843e-01     5.3390e-01     3.1976e-01
    /// </pre>
    public class DFTCurveFile : CurveFile {

        #region Constructors
        /// <summary>
        /// Constructs an empty DFT-file.
        /// </summary>
        public DFTCurveFile()
        {
            FileType = CurveFileType.Unknown_DFT;
        }

        /// <summary>
        /// Constructs a DFT-file.
        /// </summary>
        public DFTCurveFile(string filename)
        {
            // Stays Unknown_DFT unless a subclass constructor sets a specific sub-type.
            FileType = CurveFileType.Unknown_DFT;
            this.filename = filename;
        }
        #endregion Constructors

        #region Statics
        /// <summary>
        /// Reads a DFT curve file and determines which sub-type will
        /// be used.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static DFTCurveFile ReadFile(string filename)
        {
            CurveFileType readType = CurveFile.ResolveFileFormat(filename);
            // Plasma and regional files get their own reader. UnknownFileType logs and returns
            // null. Any other result, such as Unknown_DFT, falls through to the generic reader
            // below.
            switch (readType) {
                case CurveFileType.Plasma_DFT:
                DFTPlasmaCurveFile plasma = new DFTPlasmaCurveFile(filename);
                    plasma.ReadFile();
                    return plasma;
                case CurveFileType.Regional_DFT:
                    DFTRegionalCurveFile regional = new DFTRegionalCurveFile( filename );
                    regional.ReadFile();
                    return regional;
                case CurveFileType.UnknownFileType:
                    Log.Error(null, "File type not recognized");
                    return null;
            }
            DFTCurveFile dftcurve = new DFTCurveFile(filename);
            dftcurve.ReadFile();
            return dftcurve;
        }

        /// <summary>
        /// Will determine which DFT-curvefiletype for a given file and return it.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static CurveFileType CheckFormatByContents(string filename)
        {
            string gotLine;
            try
            {
                using (StreamReader f = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding()))
                {
                    gotLine = f.ReadLine();
                }
                // An empty file yields Unknown_DFT, not UnknownFileType, so CheckFormat still
                // accepts it.
                if (gotLine == null)
                    return CurveFileType.Unknown_DFT;

                // Looks at no more than the first 10 characters. After trimming, Substring(0, 3)
                // throws on a line with fewer than three non-blank characters, and the catch below
                // turns that into UnknownFileType.
                string gotTag = gotLine.Substring(0, gotLine.Length >= 10 ? 10 : gotLine.Length);
                gotTag = gotTag.Trim();
                gotTag = gotTag.Substring(0, 3);
                if (gotTag.Equals("DFT"))
                    return CurveFileType.Regional_DFT;
                // "# I" matches the plasma header's first line, "# Injection time:".
                if (gotTag.Equals("# I"))
                    return CurveFileType.Plasma_DFT;

                return CurveFileType.Unknown_DFT;
            }
            catch (Exception x)
            {
                Log.Error(null, "Failed to read file", x);
                return CurveFileType.UnknownFileType;
            }
        }

        /// <summary>
        /// Will determine if a dftCurveFile is recognized.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool CheckFormat(string filename)
        {
            FileInfo f = new FileInfo(filename);
            
            // If it is an Image File (IF) it cannot be a plasma file.
            if (String.Compare(f.Extension, ".if",  true) == 0)
                return false;
            if (String.Compare(f.Extension, ".idwc", true) == 0 ||
                String.Compare(f.Extension, ".idw", true) == 0)
                return false;
            if (String.Compare(f.Extension, ".xml", true) == 0 ||
                String.Compare( f.Extension, ".html", true) == 0)
                return false;

            try
            {
                CurveFileType dftresult = CheckFormatByContents(filename);
                // Only UnknownFileType is rejected; Unknown_DFT counts as a readable DFT file.
                return dftresult != CurveFileType.UnknownFileType;

            }
            catch (Exception x)
            {
                ValleVik.Common.Logger.Log.Error(null, "Fileformat not recognized.", x);
            }

            return false;
        }
        #endregion Statics

        #region Public functions

        /// <summary>
        /// Reads all data contained within the file and stores it inside the curves object.
        /// @see CurveFile
        /// </summary>
        public override void ReadFile()
        {
            if (this.filename == null)
                Log.Error(this, "File was 'null'");

            //First read all the data from the stream
            string dataString;
            using (StreamReader f = new StreamReader(new FileStream(this.filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding()))
            {
                dataString = f.ReadToEnd();
            }

            // Generate empty header, so that we can determine the number of columns.
            StringReader reader = new StringReader(dataString);
            // Builds a MID-time table whose column count comes from the first line. Because the
            // type is MID, readCurves takes values from word 1 onward. The comments it passes are
            // dropped again, since readCurves gathers them from the start.
            int commentCount = Comments.Length;
            generateEmptyHeader(ref reader);
            Array.Resize<String>(ref Comments, commentCount);

            reader.Close();

            // Now read headerpart of curve file
            string[] lines = System.IO.File.ReadAllLines(filename);
            string gotTimeUnitStr=string.Empty, gotDataUnitStr=string.Empty;
            foreach (string ln in lines)
            {
                if (ln.StartsWith("# Activity units:"))
                {
                    // The data unit text is lowercased but not trimmed here, unlike the time unit.
                    gotDataUnitStr = ln.Substring(ln.LastIndexOf("units:") + 6).ToLower();
                }
                else if (ln.StartsWith("# Time units:"))
                {
                    gotTimeUnitStr = ln.Substring(ln.LastIndexOf("units:") + 6).Trim().ToLower();
                }
                else if (ln.StartsWith("# unit :="))
                {
                    gotDataUnitStr = ln.Substring(ln.LastIndexOf("unit :=") + 7).ToLower();
                }
                else if (ln.StartsWith("# timeunit :="))
                {
                    gotTimeUnitStr = ln.Substring(ln.LastIndexOf("unit :=") + 7).Trim().ToLower();
                }
            }			

            // Parse units
            TimeUnit time = TimeUnit.Parse(gotTimeUnitStr);
            if (time.Equals(TimeUnit.Unknown))
            {
                // A missing or unrecognised time unit is read as minutes.
                time = TimeUnit.Minute; // Default to minute
            }

            // Parse unit
            if (gotDataUnitStr.Equals("."))
                Curves.Unit = DataUnit.Unknown;
            else
                Curves.Unit = DataUnit.Parse(gotDataUnitStr);

            // Generate curves
            reader = new StringReader(dataString);
            readCurves(ref reader, time);

            reader.Close();
        }

        /// <summary>
        /// Will write all data to the specified filename.
        /// filename is not allowed to be null.
        /// </summary>
        public override void WriteFile()
        {
            if (this.filename == null)
            {
                Log.Error(this, "File name was 'null'");
                return;
            }

            this.WriteFile(this.filename);
        }

        /// <summary>
        /// Will write data to the newly specified file.
        /// </summary>
        /// <param name="filename"></param>
        public virtual void WriteFile(string filename) {
            this.WriteFile(filename, TimeUnit.Second);
        }

        /// <summary>
        /// Will write data to the newly specified file, with a first line giving the time unit.
        /// </summary>
        public virtual void WriteFile(string filename, TimeUnit timeunit) {
            using (StreamWriter f = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), new ASCIIEncoding()))
            {
                f.AutoFlush = true;
                f.Write("# Time units: " + timeunit + "\r\n" + GetDataAsString(timeunit));
            }
        }

        /// <summary>
        /// Returns the object as a string.
        /// </summary>
        /// <returns>Returns the object as a string.</returns>        
        public override string ToString()
        {
            return "DFTCurveFile[" +
                "filename=" + filename +
                " filetype=" + FileType +
                "]";
        }
        #endregion Public functions

        #region Internal helper functions

        /// <summary>
        /// Outputs all the data as a string, so that it can be saved to a file.
        /// </summary>
        /// <returns></returns>
        protected string GetDataAsString(TimeUnit time)
        {
            StringBuilder output = new StringBuilder();
            StringWriter writer = new StringWriter(output);
            try
            {
                writeCurves(ref writer, time);

                // Comment lines go after all data rows. Time unit lines read from a file are left
                // out: the times are written in the unit given here, and the reader takes the last
                // such line.
                foreach (string tmp in Comments)
                    if (!tmp.StartsWith("# Time units:") && !tmp.StartsWith("# timeunit :="))
                        writer.WriteLine(tmp);

                writer.Flush();
            }
            catch (System.Exception e)
            {
                // On error the message is logged and whatever was written so far is returned.
                Log.Error(this, "String writing failed: " + e + " -- " + e.StackTrace + "\r\n>>" + e.Source);
            }
            finally
            {
                writer.Close();
            }

            return output.ToString();
        }
        #endregion Internal helper functions

        #region Read and Write helper functions

        /// <summary>
        /// Will read all the data for an entire dft (not plasma) file.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="time"></param>
        protected void readCurves(ref StringReader reader, TimeUnit time)
        {
            string[] words = null;
            TableCell[] cells = null;
            FrameTimeCell ftc = null;

            // Read curve frames
            double tconvert = Unit.ConvertValue(time, TimeUnit.Millisecond, 1);
            int idx = 1;
            // START_END rows carry two time words, so value columns start one word later.
            if (Curves.Timetype == FrameTimeCell.FrameTimetype.START_END)
            {
                idx = 2;
            }

            // Parse each line
            do
            {
                // Read and parse a line from input
                words = ReadWordsFromLine(ref reader);

                // In a do-while, continue jumps to the loop condition, so a null word array from
                // the end of input ends the loop.
                if (words == null || words.Length == 0)
                    continue;

                // Try to convert first word to double
                try { StrToDouble(words[0]); }
                catch
                {
                    // couldn't convert, this is no columns
                    continue;
                }

                // Create TableCell array
                Int32 columns = Curves.Columns;
                cells = new TableCell[columns];

                // Create FrameTimeCell
                if (Curves.Timetype == FrameTimeCell.FrameTimetype.START_END)
                {
                    ftc = new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END);
                    ftc.start_time = StrToDouble(words[0]);
                    ftc.end_time = StrToDouble(words[1]);
                }
                else
                {
                    ftc = new FrameTimeCell(FrameTimeCell.FrameTimetype.MID);
                    ftc.mid_time = StrToDouble(words[0]);
                }
                ftc *= tconvert;

                // Create Tablecells
                for (int i = 0; i < columns; i++)
                {
                    cells[i] = new TableCell();
                    // "." in a value column becomes NaN. A row with fewer than columns + idx words
                    // throws IndexOutOfRangeException.
                    if (words[i + idx].Equals("."))
                        cells[i].Value = double.NaN;
                    else
                        cells[i].Value = StrToDouble(words[i + idx]);
                }


                Curves.AddRow(ftc, cells);

            } while (words != null);
        }

        #region String helper functions

        /// <summary>
        /// Converts the string to a double using the invariant culture.
        /// Any trailing ',' signs will be removed.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected double StrToDouble(String str)
        {	
            // Trailing commas are dropped so comma-separated words still parse. The invariant
            // culture keeps '.' as the decimal separator under any locale.
            return Convert.ToDouble(str.TrimEnd(new char[]{','}), CultureInfo.InvariantCulture);			
        }

        /// <summary>
        /// Will fix a string to a specified length.
        /// Truncates it if it is to big. Pads right if it is too small.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected String FixStr(String input, int length)
        {
            if (input == null)
                return new String(' ', length);

            int diff = length - input.Length;
            // Longer input is cut, shorter input is padded. For example, FixStr("12.800", 11)
            // gives "12.800" followed by five spaces.
            if (diff < 0)
                return input.Substring(0, length);

            if (diff == 0)
                return input;

            return input.PadRight(input.Length + diff, ' ');
        }

        #endregion String helper functions

        /// <summary>
        /// Will write the curve data rows.
        /// </summary>
        /// <param name="writer"></param>
        protected void writeCurves(ref StringWriter writer, TimeUnit time)
        {
            // Convert time
            double tconvert = Unit.ConvertValue(TimeUnit.Millisecond, time, 1);

            // Write data
            for (int i = 0; i < Curves.Rows; i++)
            {
                // Write time
                FrameTimeCell ftc = Curves.GetTimeCell(i);
                // Converts the stored milliseconds into the unit requested for output.
                ftc *= tconvert;
                if (ftc.type == FrameTimeCell.FrameTimetype.START_END)
                {
                    // Two 11-character fields take the same 22 characters as a single time field,
                    // so value columns line up whatever the time type.
                    writer.Write(FixStr(ftc.start_time.ToString("F3", CultureInfo.InvariantCulture), 11));
                    writer.Write(FixStr(ftc.end_time.ToString("F3", CultureInfo.InvariantCulture), 11));
                }
                else if (ftc.type == FrameTimeCell.FrameTimetype.START)
                {
                    writer.Write(FixStr(ftc.start_time.ToString("F3", CultureInfo.InvariantCulture), 22));
                }
                else
                {
                    writer.Write(FixStr(ftc.mid_time.ToString("F3", CultureInfo.InvariantCulture), 22));
                }

                // Write values
                TableCell[] cells = Curves.GetRow(i);
                foreach (TableCell cell in cells)
                {
                    // Null cells and NaN are both written as ".", which the reader turns back into
                    // NaN.
                    if (cell == null || double.IsNaN(cell.Value))
                    {
                        writer.Write(FixStr(".", 20));
                    }
                    else
                    {
                        double value = (double)cell;
                        // "e11" gives a mantissa with 11 decimals and a three-digit exponent, for
                        // example 3.49860000000e-001. That is 18 characters, or 19 with a minus
                        // sign, so a 20-character field always leaves at least one separating
                        // space.
                        string str = value.ToString("e11", CultureInfo.InvariantCulture);
                        writer.Write(FixStr(str, 20));
                    }
                }
                // Rows always end with CRLF, whatever the platform.
                writer.Write("\r\n");
            }
        }

        /// <summary>
        /// If we find ourselves with an empty header, then it is likely that we have never read a header.
        /// We will need to count the number of columns, so that we can setup our Table for the curves.
        /// </summary>
        protected void generateEmptyHeader(ref StringReader reader) {
            // Generate emptys header with correct number of columns
            String[] words = ReadWordsFromLine(ref reader);
            if (words == null)
                Log.Error("No header data found");

            // One word is the frame time, so a six-word first line gives 5 columns. An empty line
            // gives 0.
            int columns = words != null && words.Length > 0 ? words.Length - 1 : 0;

            Curves = new TACTable(FrameTimeCell.FrameTimetype.MID, columns);
        }

        #endregion Read and Write helper functions
    }
}
