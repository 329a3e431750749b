/*
 * Reads and writes a text file of fitted model parameters per region. The file has a keyed header
 * of program, date, input files and fit settings, then a table whose columns are parameter names
 * and whose rows are regions, each optionally followed by SD and confidence-limit rows. ReadFile
 * splits the text at the last line starting with "Region". ReadHeader parses the header by keyed
 * lookups, ReadData parses the table with the ReadState machine, and parameter units are then
 * taken from a stored "# Units :" comment. WriteFile builds text with WriteHeader and WriteData in
 * the layout the readers expect, fixing column widths with FixStr.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using ValleVik.Common;

namespace ValleVik.Curve
{
    public class RESFile : JALTETORFile
    {
        /// <summary>
        /// Steps of ReadData's per-region loop: Name parses a region line, Identify picks what the
        /// next line is, the three value states fill SD or confidence limits, RowFinished stores
        /// the row, and END stops the loop.
        /// </summary>
        private enum ReadState
        {
            RowFinished,
            Name,
            StandardDeviation,
            CL_lower,
            CL_upper,
            Identify,
            END
        }

        public struct RHeader
        {
            public string ProgramName, ProgramVersion, CopyrightInformation;
            public System.DateTime Date;
            public string Study, DataFile, PlasmaFile, BloodFile, ROIFile, ReferenceFile, ReferenceRegion;
            public string TissueDensity, Beta, Vb, DataRange;
            public double DataNr;
            public string LumpedConstant, FitTime, FitMethod;
            public bool Weighted;
            public string Concentration;
        }

        const string copyrightString = "(c) ";

        /// <summary>
        /// Trimmed lines starting with '#', collected by readWordsFromLine while reading; WriteData
        /// appends them after the table, except the "# Units :" line, which it rebuilds from
        /// Parameter_Units.
        /// </summary>
        public List<string> Comments;
        public RHeader Header;
        private ParameterTable table;

        #region Basics

        public RESFile()
        {
            Comments = new List<string>();

            filename = null;

            // A "." means the field is absent: WriteHeaderLine skips such fields, and getString
            // returns "." for keys it cannot find, so missing fields stay missing across a read
            // and a write.
            Header.Beta = ".";
            Header.BloodFile = ".";
            Header.CopyrightInformation = ".";
            Header.DataFile = ".";
            Header.DataRange = ".";
            Header.Date = new System.DateTime();
            Header.FitTime = ".";
            Header.LumpedConstant = ".";
            Header.PlasmaFile = ".";
            Header.ProgramName = ".";
            Header.ProgramVersion = ".";
            Header.ReferenceFile = ".";
            Header.ReferenceRegion = ".";
            Header.ROIFile = ".";
            Header.Study = ".";
            Header.TissueDensity = ".";
            Header.Vb = ".";
            // NaN marks a missing data count; WriteHeader then writes no "Data nr:" line.
            Header.DataNr = double.NaN;
            Header.FitMethod = ".";
            Header.Weighted = false;
            Header.Concentration = ".";
        }

        public RESFile(string filename)
            : this()
        {
            this.filename = filename;
        }

        /// <summary>
        /// The parsed table; ReadData replaces it on each read, and WriteData and ToString use it.
        /// </summary>
        public ParameterTable Data
        {
            get { return table; }
            set { table = value; }
        }

        #endregion

        #region File Input/Output

        public override void ReadFile()
        {
            // The parameterless overloads need the filename given to the constructor; a null name
            // throws TPCRESFileException.
            if (filename == null)
                throw new TPCRESFileException("You have not given a filename.");
            ReadFile(filename);
        }

        public void ReadFile(string filename)
        {
            string str;

            // The whole file is read as ASCII text, and all parsing works on that string.
            using (StreamReader sr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding()))
            {
                str = sr.ReadToEnd();
            }

            string header = "";
            string data = "";

            try
            {
                // Text before the last "\nRegion" is the header, and the rest, starting with that
                // newline, is the table. With no such line LastIndexOf gives -1, Substring throws,
                // and the catch turns that into TPCRESFileException.
                header = str.Substring(0, str.LastIndexOf("\nRegion"));
                data = str.Substring(str.LastIndexOf("\nRegion"));
            }
            catch (System.Exception)
            {
                throw new TPCRESFileException("ReadFile: The file " + filename + " was not in correct RES format.");
            }

            // Make sure there is at least some minimal information
            if (!header.ToLower().Contains("date:") || !header.ToLower().Contains("weight"))
                throw new TPCRESFileException("ReadFile: The file " + filename + " was not in correct RES format.");


            // Header first, then table; the units search below relies on comment lines collected
            // while these two read.
            ReadHeader(header);
            ReadData(data);

            // If several comments start with "# Units :", the last one wins, because each match
            // overwrites units.
            string[] units = new string[] { };
            foreach (string comment in Comments)
                if (comment.StartsWith("# Units :"))
                {
                    string trimmed = comment.Trim();
                    units = trimmed.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                }

            List<string> lst = new List<string>();
            // The split keeps the three label words, so "# Units : 1/min ml/ml" gives "#",
            // "Units", ":", "1/min", "ml/ml" and this loop keeps {"1/min", "ml/ml"}. With no units
            // comment, Parameter_Units becomes an empty array.
            for (int i = 3; i < units.Length; i++)
                lst.Add(units[i]);

            Data.Parameter_Units = lst.ToArray();
            
        }

        public override void WriteFile()
        {
            if (filename == null)
                throw new TPCRESFileException("You have not given a filename.");
            WriteFile(filename);
        }

        public void WriteFile(string filename)
        {
            // FileMode.Create replaces any existing file; header and table are written as one
            // ASCII string.
            using (StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), new ASCIIEncoding()))
            {
                sw.AutoFlush = true;

                sw.Write(WriteHeader() + WriteData());
            }
        }

        #endregion

        #region Conversions

        // Output the data as if it would be in file.
        public override string ToString()
        {
            return table.ToString();
        }

        #endregion

        #region Reading

        // Does the actually read.
        private void ReadHeader(string text)
        {

            StringReader sr = new StringReader(text);  // create reader of the text.

            // Program information to the first lines of the text.
            string[] words = readWordsFromLine(ref sr);
            if (words.Length < 2)
                throw new TPCRESFileException("Missing or invalid program information");
            Header.ProgramName = words[0];
            Header.ProgramVersion = words[1];
            if (words.Length > 2)
            {
                Header.CopyrightInformation = words[2];
                for (int i = 3; i < words.Length; i++)
                    Header.CopyrightInformation += " " + words[i];
            }

            // getString searches the whole header text, so keys can appear in any order. A missing
            // "Date:" yields ".", which fails every format below and throws.
            string str = getString("Date:", ref text);
            try
            {
                // Dates are tried against these exact formats under the invariant culture; the
                // first is the one WriteHeader writes, so written files read back.
                string[] formats = { "yyyy-MM-dd HH:mm:ss", "dd.M.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm:ss", "d.M.yyyy HH:mm:ss", "yyyy-MM-dd", "dd.M.yyyy", "d.M.yyyy" };
                Header.Date = System.DateTime.ParseExact(str, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            }
            catch (System.Exception)
            {
                throw new TPCRESFileException("ReadFile(): Cannot convert datetime. Datetime was in invalid format.");
            }
            Header.DataFile = getString("Data file:", ref text);
            Header.BloodFile = getString("Blood file:", ref text);
            Header.PlasmaFile = getString("Plasma file:", ref text);
            Header.ReferenceFile = getString("reference_times file:", ref text);
            Header.ROIFile = getString("ROI file:", ref text);
            Header.ReferenceRegion = getString("reference_times region:", ref text);
            Header.DataRange = getString("Data range:", ref text);
            Header.Study = getString("Study:", ref text);
            Header.TissueDensity = getString("Tissue density:", ref text);
            Header.Vb = getString("Vb:", ref text);
            Header.Beta = getString("Beta:", ref text);
            Header.FitTime = getString("Fit time:", ref text);
            Header.LumpedConstant = getString("Lumped constant:", ref text);
            Header.Concentration = getString("Concentration:", ref text);
            Header.FitMethod = getString("Fit method:", ref text);
            // A "." from a missing key becomes NaN; other text goes through StrToDouble, which
            // throws if it is not an invariant-culture number.
            string Data_nr = getString("Data nr:", ref text);
            if (Data_nr.Equals("."))
                Header.DataNr = double.NaN;
            else
                Header.DataNr = StrToDouble(Data_nr);
            // Weighting comes from a "Data was weighted" or "Data was not weighted" sentence, as
            // WriteHeader writes it. Otherwise a "Weighting:" key decides, where only the exact
            // value "Yes" means weighted; any other value, or no key, means unweighted.
            if (text.Contains("Data was not weighted"))
                Header.Weighted = false;
            else if (text.Contains("Data was weighted"))
                Header.Weighted = true;
            else
            {
                string weighting = getString("Weighting:", ref text);
                if (weighting.Equals("."))
                    Header.Weighted = false;
                else if (weighting.Equals("Yes"))
                    Header.Weighted = true;
                else
                    Header.Weighted = false;
            }
        }

        private void ReadData(string text)
        {
            StringReader sr = new StringReader(text);

            // The data text starts with the "Region" title line; its first word is the title and
            // the rest become parameter names in order.
            string[] words = readWordsFromLine(ref sr);
            table = new ParameterTable();

            for (int i = 1; i < words.Length; i++)
                table.Parameters.Add(words[i]);


            // If there are no region lines, or the first one has no values beyond name, secondary
            // name and plane, the table keeps its parameters but gets no regions.
            words = readWordsFromLine(ref sr);
            if (words == null || words.Length <= 3)
                return;

            RegionCell h = new RegionCell();
            // The value count of the first region line fixes the row width for every later region,
            // because RowFinished allocates each new row with this length.
            RESCell[] rowdata = new RESCell[words.Length - 3];
            ReadState state = ReadState.RowFinished;

            state = ReadState.Name;
            bool isSD = false, isCLlower = false, isCLupper = false;
            do
            {
                switch (state)
                {
                    // Region lines start with three label words; the values after them map in
                    // order onto the parameters.
                    case ReadState.Name:
                        h.Region.Name = words[0];
                        h.Region.SecondaryName = words[1];
                        h.Region.Plane = words[2];

                        for (int i = 3; i < words.Length; i++)
                            rowdata[i - 3] = new RESCell(StrToDouble(words[i]));
                        state = ReadState.Identify;
                        words = readWordsFromLine(ref sr);
                        break;
                    case ReadState.Identify:
                        // The line already read decides the next state. End of text, or all three
                        // extras already seen, finishes the row. An unseen SD line, or an unseen
                        // CL line with "upper" or "lower" as its third word, goes to that state.
                        // Anything else is taken as the next region line and finishes the current
                        // row without reading further, so Name reuses it.
                        if (words == null)
                            state = ReadState.RowFinished;
                        else if (isSD && isCLlower && isCLupper)
                            state = ReadState.RowFinished;
                        else if (words[0].Equals("SD") && !isSD)
                            state = ReadState.StandardDeviation;
                        else if (words[0].Equals("CL") && words[2].ToLowerInvariant().Equals("upper") && !isCLupper)
                            state = ReadState.CL_upper;
                        else if (words[0].Equals("CL") && words[2].ToLowerInvariant().Equals("lower") && !isCLlower)
                            state = ReadState.CL_lower;
                        else
                            state = ReadState.RowFinished;
                        break;
                    // SD and CL lines also carry three label words, as WriteData writes "SD . .",
                    // so their values start at index 3 and line up with the region's values.
                    case ReadState.StandardDeviation:
                        isSD = true;
                        h.SD = true;

                        for (int i = 3; i < words.Length; i++)
                            rowdata[i - 3].SD = StrToDouble(words[i]);
                        state = ReadState.Identify;
                        words = readWordsFromLine(ref sr);
                        break;
                    case ReadState.CL_lower:
                        isCLlower = true;
                        // The second word is the confidence level with a trailing '%', so "95%"
                        // gives 95 once its last character is cut off.
                        h.CL_lower = StrToDouble(words[1].Substring(0, words[1].Length - 1));

                        for (int i = 3; i < words.Length; i++)
                            rowdata[i - 3].CL_lower = StrToDouble(words[i]);
                        state = ReadState.Identify;
                        words = readWordsFromLine(ref sr);
                        break;
                    case ReadState.CL_upper:
                        isCLupper = true;
                        h.CL_upper = StrToDouble(words[1].Substring(0, words[1].Length - 1));

                        for (int i = 3; i < words.Length; i++)
                            rowdata[i - 3].CL_upper = StrToDouble(words[i]);
                        state = ReadState.Identify;
                        words = readWordsFromLine(ref sr);
                        break;
                    case ReadState.RowFinished:
                        isSD = isCLlower = isCLupper = false;
                        // Stores the header and row built so far; fresh objects follow so the
                        // stored ones are not overwritten by the next region.
                        table.Regions.Add(h, rowdata);
                        h = new RegionCell();
                        rowdata = new RESCell[rowdata.Length];

                        // A null line means the text has ended; otherwise words already holds the
                        // next region line, which Name parses without another read.
                        if (words == null)
                            state = ReadState.END;
                        else
                            state = ReadState.Name;
                        break;
                }

            } while (state != ReadState.END);
        }
        #endregion

        #region Printing

        /// <summary>
        /// A "." is the file's mark for a missing number and maps to NaN; DoubleToStr maps NaN back
        /// to ".".
        /// </summary>
        static private double StrToDouble(string str)
        {
            if (str.Equals("."))
                return double.NaN;
            return System.Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture);
        }

        private string WriteHeader()
        {
            StringBuilder str = new StringBuilder();

            string copyright = Header.CopyrightInformation;
            if (!copyright.StartsWith(copyrightString))
                copyright = copyrightString + copyright;

            // The name is cut or padded to 12 characters and the version to 5, so longer names or
            // versions lose their end.
            str.Append(FixStr(Header.ProgramName, 12) + " " + FixStr(Header.ProgramVersion, 5) + copyright + "\r\n");

            // The date is always written, in the first format ReadHeader accepts.
            str.Append(FixStr("Date:", 18) + Header.Date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
            WriteHeaderLine(ref str, "Data file:", Header.DataFile);
            WriteHeaderLine(ref str, "Blood file:", Header.BloodFile);
            WriteHeaderLine(ref str, "Plasma file:", Header.PlasmaFile);
            WriteHeaderLine(ref str, "reference_times file:", Header.ReferenceFile);
            WriteHeaderLine(ref str, "ROI file:", Header.ROIFile);
            WriteHeaderLine(ref str, "Study:", Header.Study);
            WriteHeaderLine(ref str, "Vb:", Header.Vb);
            WriteHeaderLine(ref str, "reference_times region:", Header.ReferenceRegion);
            WriteHeaderLine(ref str, "Fit time:", Header.FitTime);
            WriteHeaderLine(ref str, "Data range:", Header.DataRange);
            WriteHeaderLine(ref str, "Beta:", Header.Beta);

            // The count is cast to int, so 12.7 is written as 12.
            if (!double.IsNaN(Header.DataNr))
                str.Append(FixStr("Data nr:", 18) + ((int)Header.DataNr).ToString() + "\r\n");

            WriteHeaderLine(ref str, "Fit method:", Header.FitMethod);
            WriteHeaderLine(ref str, "Tissue density:", Header.TissueDensity);
            WriteHeaderLine(ref str, "Lumped constant:", Header.LumpedConstant);
            WriteHeaderLine(ref str, "Concentration:", Header.Concentration);

            // One of the two sentences ReadHeader checks is always written, which also supplies
            // the "weight" text ReadFile requires. The unweighted form adds a blank line before
            // the table.
            if (Header.Weighted)
                str.Append("Data was weighted.\r\n");
            else
                str.Append("Data was not weighted.\r\n\r\n");

            return str.ToString();

        }
        private string WriteData()
        {
            StringBuilder str = new StringBuilder();

            // Title row: "Region" in 22 characters, then each parameter name in 17; ReadData drops
            // the first word and takes the rest as names.
            str.Append(FixStr("Region", 22));
            for (int i = 0; i < table.Parameters.Count; i++)
                str.Append(FixStr(table.Parameters.GetName(i), 17));
            str.Append("\r\n");

            // The units row starts with the same "# Units :" text that ReadFile searches for, and
            // its three label words are the ones ReadFile skips.
            if (table.Parameter_Units != null)
            {
                str.Append(FixStr("# Units :", 22));
                foreach (string s in table.Parameter_Units)
                    str.Append(FixStr(s, 17));
                str.Append("\r\n");
            }

            for (int i = 0; i < table.Regions.Count; i++)
            {
                RegionCell header = table.Regions.GetHeader(i);
                TableCell[] datarow = table.Regions.GetParameters(i);

                // Name, secondary name and plane are joined with spaces and fixed to 24
                // characters; ReadData reads them back as the first three words.
                str.Append(FixStr(header.Region.Name + " " + header.Region.SecondaryName + " " + header.Region.Plane, 24));
                for (int j = 0; j < table.Parameters.Count; j++)
                    str.Append(FixStr(DoubleToStr(((RESCell)datarow[j]).Value), 17));
                str.Append("\r\n");

                if (header.SD)
                {
                    // Placeholder label of three words, so SD values start at the same word index
                    // as region values.
                    str.Append(FixStr("  SD    .     .", 24));
                    for (int j = 0; j < table.Parameters.Count; j++)
                        str.Append(FixStr(DoubleToStr(((RESCell)datarow[j]).SD), 17));
                    str.Append("\r\n");
                }

                if (!double.IsNaN(header.CL_lower))
                {
                    // Writes a label such as "  CL    95%   lower", whose second word ReadData
                    // strips of '%' and whose third word selects lower or upper; a NaN level
                    // writes no row.
                    str.Append(FixStr("  CL    " + header.CL_lower + "%   lower", 24));
                    for (int j = 0; j < table.Parameters.Count; j++)
                        str.Append(FixStr(DoubleToStr(((RESCell)datarow[j]).CL_lower), 17));
                    str.Append("\r\n");
                }

                if (!double.IsNaN(header.CL_upper))
                {
                    str.Append(FixStr("  CL    " + header.CL_upper + "%   upper", 24));
                    for (int j = 0; j < table.Parameters.Count; j++)
                        str.Append(FixStr(DoubleToStr(((RESCell)datarow[j]).CL_upper), 17));
                    str.Append("\r\n");
                }

            }

            // Units comments are skipped here, since the units row above already holds them.
            foreach (string s in Comments)
                if (!s.StartsWith("# Units :"))
                    str.Append(s + "\r\n");

            return str.ToString();
        }

        private string DoubleToStr(double number)
        {
            if (double.IsNaN(number))
                return ".";
            // F8 gives eight decimals and the text is cut to 16 characters, so 12345678.9 becomes
            // "12345678.9000000"; within FixStr's 17 columns at least one space then separates
            // values.
            string str = number.ToString("F8", System.Globalization.CultureInfo.InvariantCulture);
            if (str.Length > 16)
                str = str.Remove(16);
            return str;
        }

        /// <summary>
        /// Writes the key padded to 18 characters followed by the value, and skips "." values so
        /// absent fields produce no line.
        /// </summary>
        private void WriteHeaderLine(ref StringBuilder str, string info, string value)
        {
            if (!value.Equals("."))
                str.Append(FixStr(info, 18) + value.ToString() + "\r\n");
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns the trimmed text between the first occurrence of the key and the next "\n", so
        /// "Vb:      5 %" gives "5 %"; returns "." when the key is absent. The key's line needs a
        /// following newline for the substring range to be valid.
        /// </summary>
        private string getString(string str, ref string text)
        {
            if (text.Contains(str))
            {
                int index = text.IndexOf(str) + str.Length;
                int index2 = text.IndexOf("\n", index);
                string str2 = text.Substring(index, index2 - index);
                str2 = str2.Trim(new char[] { ' ', '\t', '\r', '\n' });
                return str2;
            }
            else
            {
                return ".";
            }
        }

        /// <summary>
        /// Read all white space sparated strings from the next line.
        /// If null is returned, the end of reader stream was reach.
        /// </summary>
        protected string[] readWordsFromLine(ref StringReader reader)
        {
            string line = "";
            bool lineFound = true;
            char[] delim = { ' ', '\t' };

            do
            {
                line = reader.ReadLine();  // read next line.
                if (line == null)
                    // The current assumption is that all end lines have been read and thus,
                    // null is returned.
                    return null;

                line = line.Trim();   // remove spaces.
                // Blank lines, and lines of a single character after trimming, are skipped.
                if (line.Length <= 1)
                    lineFound = false;            // read next line
                else if (line[0] == '#')
                {
                    // Comment lines are kept, trimmed, in Comments and are not parsed as data.
                    Comments.Add(line); // if the line is a comment, it is stored and next line is read
                    lineFound = false;
                }
                else
                    lineFound = true;  // The line is ok, processing the information can start.
            } while (!lineFound);

            // Words are split on spaces and tabs with empty entries dropped, so runs of padding
            // between columns count as one separator.
            return line.Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        /// <summary>
        /// Make sure a string is limited in length and has a certain amount of length overall.
        /// It gives string of length length by copying input and then filling the end with extra space.
        /// If input is null, a string of length is returned.
        /// Or, it cuts the input to make sure the length is correct.
        /// </summary>
        protected string FixStr(string input, int length)
        {
            // essentially return string which is length long, consisting of input + spaces.
            if (input == null)
                return new string(' ', length);
            // Longer input is cut to length and shorter input padded with spaces on the right;
            // "Date:" with length 18 gives its five characters plus 13 spaces.
            int diff = length - input.Length;
            if (diff < 0)
                return input.Substring(0, length);
            if (diff == 0)
                return input;
            return input.PadRight(input.Length + diff, ' ');
        }
    }
}
