using System;
using System.Text;
using System.IO;
using System.Globalization;
using ValleVik.Common;
using static ValleVik.Common.Logger;

namespace ValleVik.Curve
{
    /// <summary>
    /// DFTPlasmaCurveFile enables reading and writing of PLASMA curves in the DFT text file  format.
    /// </summary>
    /// The DFT-Plasma format is as follows:
    /// 
    /// # Injection time: 2005-08-10-12.35.48
    /// # Isotope: 18F
    /// # Calibration coefficient: 0.500140977036002
    /// # Activity units: Bq/ml
    /// #               Time      AvgActivity
    ///          3.40000e-01    4.1867942e+04
    ///          7.04611e-01    4.4667266e+04
    ///          1.59643e+00    4.4634639e+04
    ///          2.79488e+00    4.4878406e+04
    ///          4.51210e+00    4.3517133e+04
    ///          6.44986e+00    4.0688125e+04
    ///          8.78205e+00    3.7837508e+04
    ///          1.16464e+01    3.3183984e+04
    ///          1.40891e+01    2.8617471e+04
    public class DFTPlasmaCurveFile : DFTCurveFile
    {

        #region Fields
        /// <summary>
        /// Holds the values parsed from the '#' header lines of a plasma file.
        /// </summary>
        public struct DFTPlasmaFileHeader {
            public DateTime     InjectionTime;
            public string        Isotope;
            public double        CalibrationCoefficient;
            public DataUnit     ActivityUnit;
            public TimeUnit     timeunit;

        }
        public DFTPlasmaFileHeader dftFileheader;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Constructs an empty DFT-file. That is init all.
        /// </summary>
        public DFTPlasmaCurveFile() {
            // Fills in the defaults that readPlasmaHeader overwrites.
            init(); 
        }

        /// <summary>
        /// Constructs a DFT-file.
        /// FileType is CurveFileType.Plasma_DFT
        /// </summary>
        public DFTPlasmaCurveFile( string filenam ) : base(filenam) {
            init();
        }
        #endregion Constructors

        #region Public functions
        /// <summary>
        /// Will determine if a DFTPlasmaCurveFile is recognized by the tag on its first line.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool CheckFormat(string filename) {

            string gotLine;
            using (StreamReader f = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding())) {
                gotLine = f.ReadLine() ?? "";
            }
            using (StringReader reader = new StringReader(gotLine)) {
                // An empty file or a first line with fewer than three non-blank characters is not
                // a plasma file.
                return gotLine.Trim().StartsWith("# I", StringComparison.Ordinal);
            }
        }


        /// <summary>
        /// This function will read all data in the file and store them into curves.
        /// @see CurveFile
        /// </summary>
        public override void ReadFile()
        {
            if (this.filename == null)
                Log.Error(this, "File name was 'null'");

            // Reset the table object
            init();

            //First read all the data from the stream
            string dataString;
            using (StreamReader f = new StreamReader(new FileStream(this.filename, FileMode.Open, FileAccess.Read), new ASCIIEncoding())) {
                dataString = f.ReadToEnd();
            }
            // reset string reader
            StringReader reader = new StringReader(dataString);
            try {
                // Read the plasma headerpart
                if(!dataString.Trim().Substring(0,3).Equals("# I"))
                    Log.Error(this,"No correct plasma header tag found in "+filename+".");  
                else
                    readPlasmaHeader(ref reader);
                
                // Generate curves
                readCurves(ref reader, dftFileheader.timeunit);
            } finally {
                reader.Close();
            }
        }

        /// <summary>
        /// Will write all data to the specified filename.
        /// filename is not allowed to be null.
        /// </summary>
        public override void WriteFile()
        {
            if (this.filename == null) {
                Log.Error(this, "File name was 'null'");
                return;
            }
            this.WriteFile(this.filename);
        }

        /// <summary>
        /// Will write data to the newly specified file.
        /// </summary>
        public override void WriteFile(string filename) {
            StringBuilder output = new StringBuilder();
            StringWriter writer = new StringWriter(output);
            try {
                // Write the plasmaheader
                writer.WriteLine("# Injection time: " + this.dftFileheader.InjectionTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                writer.WriteLine("# Isotope: " + dftFileheader.Isotope);
                writer.WriteLine("# Calibration coefficient: " + dftFileheader.CalibrationCoefficient.ToString(CultureInfo.InvariantCulture));

                // Write units
                if (this.dftFileheader.ActivityUnit == DataUnit.Unknown)
                    writer.WriteLine("# Activity units: .");
                else
                    writer.WriteLine("# Activity units: " + dftFileheader.ActivityUnit);

                // readPlasmaHeader accepts this text when it contains "min", "sec" or "s".
                writer.WriteLine("# Time units: " + this.dftFileheader.timeunit );                

                // Times are written in the same unit as the "# Time units:" line above, so a read
                // gives back the same values.
                writeCurves(ref writer, dftFileheader.timeunit);

                foreach (string tmp in this.Comments)
                    writer.WriteLine(tmp);

                // The file is created, truncating any old one, only after the whole text has been
                // built in memory.
                using (StreamWriter file = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), new ASCIIEncoding())) {
                    file.AutoFlush = true;
                    file.Write(output.ToString());
                }

                writer.Flush();
            } finally {
                writer.Close();
            }
        }

        #endregion Public functions

        #region Internal helper functions
        private void init() {
            FileType = CurveFileType.Plasma_DFT;
            // NaN and "." mark a missing coefficient and an unknown isotope, matching what the
            // parsers fall back to.
            dftFileheader.CalibrationCoefficient = double.NaN;
            dftFileheader.InjectionTime = new DateTime();
            dftFileheader.Isotope = ".";
            dftFileheader.timeunit = TimeUnit.Minute;

            Curves = new TACTable();
        }

        /// <summary>
        /// Will read the plasma header for a DFT plasma type file.
        /// </summary>
        /// <param name="reader"></param>
        private void readPlasmaHeader(ref StringReader reader)
        {
            string gotInjdate = "",
                   gotIsotope = "",
                   gotCalibrationCoef = "",
                   gotQtty = "",
                   gotTimeUnitStr = "";

            // Go over the first 5 lines, which hold the header. All other lines
            // should be data.
            for(int i=0;i<5;i++) {
                string tline = reader.ReadLine();
                // The tests are independent, so a later line with the same key overwrites an
                // earlier one.
                if (tline.StartsWith("# Injection time:"))
                {
                    gotInjdate = tline.Substring(tline.LastIndexOf("time:") + 5);
                }
                if (tline.StartsWith("# Isotope:"))
                {
                    gotIsotope = tline.Substring(tline.LastIndexOf("Isotope:") + 8);
                }
                if (tline.StartsWith("# Calibration coefficient:"))
                {
                    gotCalibrationCoef = tline.Substring(tline.LastIndexOf("ficient:") + 8);
                }
                if (tline.StartsWith("# Activity units:"))
                {
                    gotQtty = tline.Substring(tline.LastIndexOf("units:") + 6).ToLower();
                }
                if (tline.StartsWith("# Time units:"))
                {
                    gotTimeUnitStr = tline.Substring(tline.LastIndexOf("units:") + 6);
                }
                if (tline.StartsWith("# unit :="))
                {
                    gotQtty = tline.Substring(tline.LastIndexOf("unit :=") + 7).ToLower();
                }
                if (tline.StartsWith("# timeunit :="))
                {
                    gotTimeUnitStr = tline.Substring(tline.LastIndexOf("unit :=") + 7);
                }
            }			

            // Parse injection date
            DateTime injTime;
            if (DateTime.TryParseExact(gotInjdate.Trim(), "yyyy-MM-dd-HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out injTime))
                dftFileheader.InjectionTime = injTime;
            else
                try { dftFileheader.InjectionTime = Convert.ToDateTime(gotInjdate.Trim()); }
                catch (Exception) { dftFileheader.InjectionTime = new DateTime(); }

            // Parse isotope
            dftFileheader.Isotope = gotIsotope.Trim();

            // Parse calibration coeff
            try { dftFileheader.CalibrationCoefficient = StrToDouble(gotCalibrationCoef.Trim()); }
            catch (Exception) { dftFileheader.CalibrationCoefficient = double.NaN; }

            // Parse unit for data
            dftFileheader.ActivityUnit = DataUnit.Parse(gotQtty);

            // Parse timeunit
            gotTimeUnitStr = gotTimeUnitStr.Trim();
            // "min" must be tested before "s", because "minutes" also contains an 's'. This string
            // is not lowercased, so "Min" or "SEC" ends up Unknown.
            if (gotTimeUnitStr.Contains("min"))
                dftFileheader.timeunit = TimeUnit.Minute;
            else if (gotTimeUnitStr.Contains("sec"))
                dftFileheader.timeunit = TimeUnit.Second;
            else if (gotTimeUnitStr.Contains("s"))
                dftFileheader.timeunit = TimeUnit.Second;
            else if (gotTimeUnitStr.Contains("."))
                dftFileheader.timeunit = TimeUnit.Unknown;
            else
                dftFileheader.timeunit = TimeUnit.Unknown;


            // A plasma curve has mid-interval times and only one column.
            Curves = new TACTable(FrameTimeCell.FrameTimetype.MID,1);
            Curves.SetUnit(gotQtty.Trim());		
        }

        #endregion Internal helper functions
    }
}
