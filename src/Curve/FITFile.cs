using System;
using System.IO;
using System.Text;
using ValleVik.Common;
using static ValleVik.Common.Logger;
using ValleVik.Curve;

namespace ValleVik.Curve
{
    /// <summary>
    /// JALTETOR FIT format Attributes
    /// 
    /// Start	    real	    Start time of region in seconds from start of the dynamic protocol
    /// End		real	    End time of region in seconds from start of the dynamic protocol
    /// dataNr      integer     Number of data i.e. time samples
    /// WSS 		real		Weighted sum of the squared residuals
    /// parNr		integer	    Number of parameters (max=6)
    /// Type		integer	    What function is modelled
    ///             0 = Unknown data type
    ///             1 = Cappannoli
    ///             2 = DOWNSLOPE -1T Monoexponential
    ///             3 = UPSLOPE - (1-exp(-k1*time))
    ///             4 = TAC generated FIT data type. parameter 1 = [Exact emperical type for fitted data; e.g. SORT, TANH, otherwise = 0], parameter 2 = [Strict end limit (t <= Strict end limit)], parameter 3...=[0-4 Max number of various expectation maximisation indexes for PRC finding]
    /// parameterNames		TableType	Fitted parameters describing the function defined by TYPE
    /// 
    /// TablePositions
    /// 0  - Start
    /// 1  - End
    /// 2  - dataNr
    /// 3  - WSS
    /// 4  - parNr
    /// 5  - Type
    /// 6  - parameterNames
    /// </summary>
    public class FITFile : JALTETORFile
    {

        private FITHeader h;
        public FITHeader Header
        {
            get { return h; }
            set { h = value; }
        }

        private ParameterTable t;
        public ParameterTable DataTable
        {
            get { return t; }
            set { t = value; }
        }

        public FITFile()
        {
            Header = new FITHeader();
            DataTable = CreateFITDataTable();
        }

        public FITFile(string filename)
        {
            this.filename = filename;
            this.Header = new FITHeader();
            this.DataTable = CreateFITDataTable();
        }

        /// <summary>
        /// Builds the empty seven-column table whose column names match the list in the class
        /// summary; the row order Start..parameterNames is what ReadFile and DataToString rely on.
        /// </summary>
        private ParameterTable CreateFITDataTable()
        {
            string[] fitParams = new string[] { "Start", "End", "dataNr", "WSS", "parNr", "Type", "parameterNames" };
            ParameterTable tp = new ParameterTable(fitParams);
            // The count checks only log; a table built from this fixed list always has seven
            // parameters and no regions, so they act as guards if the list is edited.
            if (tp.Parameters.Count != 7)
            {
                Log.Error(this, "Wrong number of parameters");
            }
            if (tp.Regions.Count != 0)
            {
                Log.Error(this, "No regions found");
            }
            return tp;
        }
        public override void ReadFile()
        {
            CheckFile(filename);

            string text = File.ReadAllText(filename);
            // Everything before the first "Region" is treated as header and everything from it on
            // as the table, so the word must start the column-title line.
            int ind = text.IndexOf("Region");
            // Log.Error is followed by Substring with a negative index if it returns, so the file
            // must contain "Region".
            if (ind < 0) {
                Log.Error(this, "Wrong File Format");
            }
            string header = text.Substring(0, ind);
            string table = text.Substring(text.IndexOf("Region"));

            Header.Parse(header);

            // Read file content
            using (StringReader sr = new StringReader(table))
            {
                // The first table line is the column-title line; it must split into exactly nine
                // words, matching the title written by DataToString.
                string line = sr.ReadLine();
                // Split row into fields
                string[] fields = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Check that there is only 9 fields
                if (fields.Length != 9)
                {
                    Log.Error(this, "file format error");
                }

                // Read rows
                while ((line = sr.ReadLine()) != null)
                {

                    // Parse Data, contents and column count is checked
                    TableCell[] cells = parseDataLine(line);
                    // parseDataLine always returns eight cells (one region cell plus seven
                    // values), so this holds for any line it returns.
                    if (8 != cells.Length)
                    {
                        Log.Error(this, "Wrong number of columns");
                    }

                    // Cell 0 becomes the row header and cells 1..7 fill the seven parameter
                    // columns in the order given in CreateFITDataTable.
                    DataTable.Regions.Add(cells[0] as RegionCell,
                        new TableCell[] { cells[1], cells[2], cells[3], cells[4], cells[5], cells[6], cells[7] });
                }
                // The row count must match the VOI count from the header; DataToString also loops
                // over NumberOfVOIs, so a mismatch breaks the write.
                if (DataTable.Regions.Count != Header.NumberOfVOIs)
                {
                    Log.Error(this, "In header there is " + Header.NumberOfVOIs + " rows but there is " + DataTable.Regions.Count);
                }
            }
        }

        /// <summary>
        /// Maximum number of fitted parameters
        /// </summary>
        public const int MAX_FITPARAMS = 6;

        public override void WriteFile()
        {
            // The backup is taken before the file is overwritten so the previous contents survive
            // as filename + ".bak".
            MakeBackup(filename);
            string headerString = Header.HeaderToString();
            string dataString = DataToString(DataTable);
            // ASCII encoding replaces any non-ASCII character in region names or header text with
            // '?'.
            File.WriteAllText(filename, headerString + dataString, Encoding.ASCII);
        }

        private string DataToString(ParameterTable pt)
        {

            // Invariant culture keeps '.' as the decimal separator on every locale so
            // parseDataLine can read the numbers back.
            IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture;

            string dataString = "";

            dataString += "Region        Plane  Start   End     ";
            dataString += "dataNr WSS       parNr Type Parameters" + Environment.NewLine;

            // Rows are written for NumberOfVOIs, not for the table's region count, so the header
            // must be kept in step with the table.
            for (int region = 0; region < Header.NumberOfVOIs; region++)
            {
                dataString += DataTable.Regions.GetHeader(region).Region.Name.PadRight(6) + " ";
                dataString += DataTable.Regions.GetHeader(region).Region.SecondaryName.PadRight(6) + " ";
                dataString += DataTable.Regions.GetHeader(region).Region.Plane.PadRight(9);
                // Parameters are looked up in lower case ("start", "datanr"), while the columns
                // were created as "Start", "dataNr"; the lookup must therefore match names without
                // regard to case.
                dataString += ((double)DataTable.Parameters.Get("start", region)).ToString("0.000", provider).PadRight(6) + " ";
                dataString += ((double)DataTable.Parameters.Get("end", region)).ToString("0.000", provider).PadRight(6) + " ";
                // Stored as double, cast to short for an integer text; PadLeft(6) then PadRight(7)
                // right-aligns it in six places plus one space.
                dataString += ((short)(double)DataTable.Parameters.Get("datanr", region)).ToString().PadLeft(6).PadRight(7);
                // Example: a WSS of 0.001234 is written as "1.23E-003".
                dataString += ((double)DataTable.Parameters.Get("wss", region)).ToString("0.00E+000", provider).PadRight(7);
                dataString += ((short)(double)DataTable.Parameters.Get("parnr", region)).ToString().PadLeft(6) + " ";
                // The type is zero-padded to four digits, e.g. type 2 is written as "0002";
                // Int16.Parse reads it back as 2.
                dataString += ((short)(double)DataTable.Parameters.Get("type", region)).ToString("0000").PadRight(5);

                string paramString = "";
                double[] parameters = (DataTable.Parameters.Get("parameterNames", region) as ParamTableCell).Parameters;
                // Only logs; all parameters are still written even when there are more than
                // MAX_FITPARAMS.
                if (parameters.Length > MAX_FITPARAMS)
                {
                    Log.Error(this, "Too many parameterNames");
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    paramString += parameters[i].ToString("0.000000E+000", provider) + " ";
                }
                // Trim drops the trailing space left by the loop so the line ends at the last
                // parameter.
                dataString += paramString.Trim();
                dataString += Environment.NewLine;
            }
            return dataString;

        }


        private static void CheckFile(string filename)
        {
            if (filename == null)
            {
                Log.Error(null, "File name was 'null'");
            }

            FileInfo file = new FileInfo(filename);
            if (!file.Exists)
            {
                Log.Error(null, "File " + filename + " doesn't exist");
            }

            string extension = file.Extension;
            extension = extension.ToLower();
            // The extension is compared case-insensitively, so ".FIT" is also accepted.
            if (extension.CompareTo(".fit") != 0)
            {
                Log.Error(null, "Wrong File Extension");
            }
        }

        /// <summary>
        /// Parse fields of line into valid dataTypes
        /// </summary> 
        /// <param name="line">string</param>
        /// <returns>table cells of the row</returns>
        private TableCell[] parseDataLine(String line)
        {
            // The currency separator is set, but Double.Parse reads the number decimal separator,
            // which a new NumberFormatInfo already sets to the invariant '.'.
            System.Globalization.NumberFormatInfo FormatInfo;
            FormatInfo = new System.Globalization.NumberFormatInfo();
            FormatInfo.CurrencyDecimalSeparator = ".";

            char[] delimits = new char[] { ' ' };
            String[] field = line.Split(delimits, StringSplitOptions.RemoveEmptyEntries);
            //Check that there is enough rows
            if (field.Length < 9)
            {
                Log.Error(this, "Too few Columns in a row");
            }

            TableCell[] cell = new TableCell[8];
            // Region name, secondary name and plane are the first three words, so none of them may
            // contain spaces.
            string r1 = field[0].ToString();
            string r2 = field[1].ToString();
            string r3 = field[2].ToString();

            var rc = new RegionCell(new RegionCell.RegionStruct(r1, r2, r3));
            cell[0] = rc;

            // Alkuaika Sekunteina
            double r4 = Double.Parse(field[3], FormatInfo);
            cell[1] = new TableCell(r4);
            // Loppuaika sekunteina
            double r5 = Double.Parse(field[4], FormatInfo);
            cell[2] = new TableCell(r5);
            // Aikasarjan luku
            int r6 = Int16.Parse(field[5]);
            cell[3] = new TableCell(r6);
            // WSS Luku. Painotettujen residuaalien neliösumma
            double r7 = Double.Parse(field[6], FormatInfo);
            cell[4] = new TableCell(r7);
            // Parametrien määrä
            int r8 = Int16.Parse(field[7]);
            cell[5] = new TableCell(r8);
            // parNr must be 1..6; see MAX_FITPARAMS.
            if (r8 < 1)
            {
                Log.Error(this, "Too few parameterNames");
            }
            if (r8 > 6)
            {
                Log.Error(this, "Too many parameterNames");
            }
            // Mallinnetun funktion tyyppi
            int r9 = Int16.Parse(field[8]);
            cell[6] = new TableCell(r9);
            double[] r10 = new double[r8];
            try
            {
                for (int j = 0; j < r8; j++)
                {
                    // Parameters start at field 9; the number read is taken from parNr, not from
                    // the line length.
                    r10[j] = Double.Parse(field[9 + j], FormatInfo);
                }
            }
            catch (IndexOutOfRangeException e)
            {
                Log.Error(this, "parNr doesn't match parameterNames table length", e);
            }
            cell[7] = new ParamTableCell(r10);
            // Extra trailing fields after the parNr parameters are also reported here.
            if (field.Length != (9 + r10.Length))
            {
                Log.Error(this, "Parameter count mismatch");
            }
            return cell;
        }

        /// <summary>
        /// Make backup to old file
        /// </summary>
        /// <param name="fname"></param>
        private void MakeBackup(string fname)
        {
            try
            {
                if (File.Exists(fname))
                {
                    // The backup name is appended, e.g. "a.fit" gives "a.fit.bak", and an existing
                    // backup is overwritten.
                    string nimi = fname + BackupExtension;
                    File.Copy(fname, nimi, true);
                }
            }
            catch (Exception e)
            {
                Log.Error(this, "Read errror", e);
            }
        }
        public const string BackupExtension = ".bak";
    }

    /// <summary>
    /// Exception class for FIT files
    /// </summary>
    public class TPCFITfileException : JALTETORException
    {

        /// <summary>
        /// Exception with 'Unknown' error message.
        /// </summary>
        public TPCFITfileException()
            : base("No message")
        {
        }

        /// <summary>
        /// Exception with custom error message.
        /// </summary>
        /// <param name="message">error message</param>
        public TPCFITfileException(string message)
            : base(message)
        {
        }

    }
}
