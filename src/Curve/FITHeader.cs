using System;
using System.Globalization;
using System.IO;

namespace ValleVik.Curve
{
    /// <summary>
    /// Header part of a FIT file: the text before the "Region" title line.
    /// 
    /// FIT1  fitprogram
    /// Date:             2008-01-15 10:35:52
    /// Nr of VOIs:       1
    /// </summary>
    public class FITHeader
    {
        private string program = ".";
        private DateTime date = DateTime.Now;

        /// <summary>
        /// Number of region rows in the table; ReadFile checks it and DataToString writes that many rows.
        /// </summary>
        public int NumberOfVOIs;

        /// <summary>
        /// Reads the program, date and VOI count from the header text. A missing VOI count gives 0.
        /// </summary>
        public void Parse(string text)
        {
            NumberOfVOIs = 0;
            using (StringReader sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("FIT"))
                        program = line.Length > 4 ? line.Substring(4).Trim() : ".";
                    else if (line.StartsWith("Date:"))
                        DateTime.TryParseExact(line.Substring(5).Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                    else if (line.StartsWith("Nr of VOIs:"))
                        NumberOfVOIs = Int32.Parse(line.Substring(11).Trim(), CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Header lines, each ending with a newline; the text holds no "Region", which starts the table.
        /// </summary>
        public string HeaderToString()
        {
            return "FIT1".PadRight(6) + program + Environment.NewLine
                + "Date:".PadRight(18) + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine
                + "Nr of VOIs:".PadRight(18) + NumberOfVOIs + Environment.NewLine;
        }
    }
}
