using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ValleVik.Common;
using ValleVik.Image;
using static ValleVik.Common.Logger;

namespace ValleVik.Curve
{
    public class IDWCCurveFile : CurveFile
    {
        #region Variables

        /// <summary>
        /// Semicolons and whitespace both separate numbers inside a data line.
        /// </summary>
        private char[] DELIMS = new char[] { ';', ' ', '\t', '\n', '\r' };

        /// <summary>
        /// A line is a comment if, after trimming, it starts with '#' or ';'; such lines are kept
        /// in Comments and written back first.
        /// </summary>
        private string[] COMMENTS = new string[] { "#", ";" };
        private string BACKUP_EXTENSION = ".bak";
        /// <summary>
        /// en-US formatting gives '.' as the decimal separator regardless of the machine locale.
        /// </summary>
        private IFormatProvider NUMBER_FORMAT = System.Globalization.CultureInfo.CreateSpecificCulture("en-us");

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor. Constructs an empty IDWC-file object.
        /// </summary>
        public IDWCCurveFile()
        {
            Init();
        }

        /// <summary>
        /// Construct an empty IDWC-file object and set it's filename to 'fname'
        /// </summary>
        /// <param name="fname"></param>
        public IDWCCurveFile(string fname)
        {
            Init();
            this.filename = fname;
        }

        /// <summary>
        /// Writes the file to filename defined in FileName-attribute of IDWCFile-object.
        /// </summary>
        public override void WriteFile()
        {
            WriteFile(this.filename);
        }

        /// <summary>
        /// Writes the file to the file defined by 'fname'.
        /// </summary>
        public void WriteFile(string fname)
        {
            try
            {
                // A read-only target is rejected before the backup, but the rejection is rewrapped
                // by the catch below with a "Writing to file failed" prefix.
                if (File.Exists(fname) && IsReadOnly(fname))
                {
                    throw new TPCIDWCFileException("File is read-only");
                }
                MakeBackup(fname);
                File.WriteAllText(fname, FileToString(), Encoding.ASCII);
            }
            catch (Exception e)
            {
                throw new TPCIDWCFileException("Writing to file failed: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the file content into this object.
        /// </summary>
        public override void ReadFile()
        {
            this.ReadFile(this.filename);
        }

        /// <summary>
        /// Reads the file defined by 'fname' into this object.
        /// </summary>
        /// <param name="fname"></param>
        public void ReadFile(string fname)
        {
            try
            {
                string content = File.ReadAllText(fname, Encoding.ASCII);

                List<FrameTimeCell> times;
                List<WeightedTableCell> data;
                int numSamples;

                // Table & numberOfSamples
                ReadData(content, out times, out data, out numSamples);

                // Table masterColumn 
                Curves = new TACTable(times.GetRange(0, numSamples).ToArray());

                // Each pass takes one region's block off the front of both lists. Example: 3
                // samples and 9 lines give three columns.
                while (data.Count > 0)
                {
                    // Table data columns
                    Curves.AddColumn(data.GetRange(0, numSamples).ToArray());
                    times.RemoveRange(0, numSamples);
                    data.RemoveRange(0, numSamples);
                }
            }
            catch (Exception e)
            {
                throw new TPCIDWCFileException("Reading file failed: " + e.Message);
            }
        }

        /// <summary>
        /// Checks if file is in IDWC format. The file must exist and be readable
        /// as an IDWC-file.
        /// </summary>
        /// <returns></returns>
        public static bool CheckFormat(string filename)
        {
            bool correct = false;
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (fi.Exists)
                {
                    // A full read is the format check; any exception, including parse errors,
                    // means the format is wrong.
                    IDWCCurveFile tf = new IDWCCurveFile() { filename = filename };
                    tf.ReadFile();
                    correct = true;
                }
            }
            catch
            {
                correct = false;
            }
            return correct;
        }

        /// <summary>
        /// Generates the contents of an IDWC-file on the basis of the IDWC-file
        /// </summary>
        /// <returns></returns>
        public string FileToString()
        {
            StringBuilder strbuilder = new StringBuilder();

            foreach (string comment in this.Comments)
            {
                strbuilder.AppendLine(comment);
            }

            // The first non-comment line is the number of samples per region, read back by
            // ReadData.
            strbuilder.AppendLine(Curves.Rows.ToString("D", NUMBER_FORMAT));

            for (int col = 0; col < Curves.Columns; col++)
            {
                strbuilder.Append(RegionString(col));
            }

            // Trim removes the final newline left by the last region line.
            return strbuilder.ToString().Trim();
        }

        /// <summary>
        /// Initializes the IDWC-file: Empty Comments, DataTable, ParamTable, zero rows and columns
        /// </summary>
        private void Init()
        {
            this.FileType = CurveFileType.IDWC;
            this.Comments = new string[0];
            this.Curves = new TACTable();
            this.filename = null;
        }

        #endregion

        #region General helper functions

        /// <summary>
        /// Backups the file about to be written to a file with same name, but different extension.
        /// </summary>
        private void MakeBackup(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    string newFname = filename + BACKUP_EXTENSION;
                    File.Copy(filename, newFname, true);
                }
            }
            catch (Exception e)
            {
                throw new TPCIDWCFileException("Can't open file for writing: " + e.Message);
            }
        }

        /// <summary>
        /// Checks if file is read-only.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private bool IsReadOnly(string filename)
        {
            return (File.GetAttributes(filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Separates comment lines from data lines. Comment lines are appended to Comments,
        /// non-empty data lines are returned.
        /// </summary>
        /// <param name="sreader"></param>
        /// <returns></returns>
        private List<string> Filter(ref StringReader sreader)
        {
            List<string> keepLines = new List<string>();
            List<string> commentLines = new List<string>();
            string line;

            while ((line = sreader.ReadLine()) != null)
            {
                line = line.Trim();    // Removes whitespaces from the beginning and end of a string

                if (IsComment(line))
                {
                    commentLines.Add(line);
                }
                else if (line.Length > 0)
                {
                    keepLines.Add(line);
                }
            }
            // everything that is not a comment or an empty line is kept
            // returns a list of strings containing the data lines

            int oldLen = this.Comments.Length;
            // Comments read from a file are appended to those already present, not replacing them.
            Array.Resize<String>(ref this.Comments, oldLen + commentLines.Count);
            Array.Copy(commentLines.ToArray(), 0, this.Comments, oldLen, commentLines.Count);

            return keepLines;
        }

        /// <summary>
        /// Checks if the line starts with a comment marker.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool IsComment(string line)
        {
            foreach (string s in COMMENTS)
            {
                if (line.StartsWith(s))
                {
                    return true;
                }
            }
            return false;
        }

        private double[] SplitLine(string line)
        {
            string[] fields = line.Split(DELIMS, StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll<string, double>(fields, stringToDouble);
        }

        private double stringToDouble(string str)
        {
            return Convert.ToDouble(str, this.NUMBER_FORMAT);
        }

        #endregion

        #region File read and writes

        /// <summary>
        /// Reads the number of samples and the time and weighted data values from the text.
        /// </summary>
        private int ReadData(string text, out List<FrameTimeCell> times, out List<WeightedTableCell> data, out int samples)
        {
            StringReader sreader = new StringReader(text);

            times = new List<FrameTimeCell>();
            data = new List<WeightedTableCell>();

            List<string> fields = Filter(ref sreader);

            // Convert.ToInt16 throws if the count is above 32767 or not an integer.
            samples = Convert.ToInt16(fields[0].ToString(NUMBER_FORMAT));
            fields.RemoveAt(0);

            // If samples is zero or the line count is not a multiple of it, no data is read and
            // the object ends with an empty table; only a negative count is an error.
            if (samples > 0 && fields.Count % samples == 0)
            {
                foreach (string field in fields)
                {
                    double[] values = SplitLine(field);
                    // Each line holds time, value, weight and a region number; the region number
                    // (the fourth field) is ignored on read.
                    if (values.Length != 4)
                    {
                        throw new TPCIDWCFileException("Wrong number of fields");
                    }
                    // Times are read as frame mid times; mid_time sets the cell's own time, which
                    // GetTimes and sorting read.
                    FrameTimeCell time = new FrameTimeCell(FrameTimeCell.FrameTimetype.MID);
                    time.mid_time = values[0];
                    times.Add(time);
                    WeightedTableCell weightedValue = new WeightedTableCell(values[1], values[2]);
                    data.Add(weightedValue);
                }
            }
            else if(samples < 0 )
            {
                throw new TPCIDWCFileException("Negative number of samples not accepted");
            }

            return fields.Count;
        }

        private string RegionString(int region)
        {
            StringBuilder strBuilder = new StringBuilder();
            FrameTimeCell[] times = Curves.GetTimeCells();
            TableCell[] tac = Curves.GetColumn(region);
            for (int i = 0; i < times.Length; i++)
            {
                // Times are written with one decimal only, so finer time values are rounded on a
                // write-read cycle.
                strBuilder.Append(((double)times[i]).ToString("F1", NUMBER_FORMAT).PadLeft(6));
                strBuilder.Append(tac[i].Value.ToString("F14", NUMBER_FORMAT).PadLeft(18));
                // Every cell in the column must be a WeightedTableCell.
                strBuilder.Append((tac[i] as WeightedTableCell).Weight.ToString("F14", NUMBER_FORMAT).PadLeft(18));
                // The last field is the 1-based region number, e.g. column 0 is written as 1.
                strBuilder.AppendLine((region + 1).ToString("D", NUMBER_FORMAT).PadLeft(3));
            }
            return strBuilder.ToString();
        }
        #endregion
    }
}
