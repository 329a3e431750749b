/*
 * Reads and writes an Interfile header as a text header whose entries are Interfile entries, and
 * adds date and time parsing on top. ToString wraps the base header text between the !INTERFILE
 * and !END OF INTERFILE lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ValleVik.Image.Interfile
{
    class InterfileFullHeader : TextHeader
    {
        public const string InterfileDateFormat = "dd:MM:yyyy";
        public const string InterfileTimeFormat = "hh:mm:ss";
        /// <summary>
        /// The exact parse tries the date format and the time format in turn, so a value matches if
        /// it fits either one alone.
        /// </summary>
        static readonly string[] interfileDateFormats = new string[]
            {
                InterfileDateFormat,
                InterfileTimeFormat
            };

        #region Constructors

        public InterfileFullHeader()
        { }
        public InterfileFullHeader(TextReader tr)
            : base(tr)
        { }
        public InterfileFullHeader(string path)
            : base(new FileInfo(path))
        { }

        #endregion

        protected override TextHeaderEntry CreateEntry(TextReader tr)
        {
            return (TextHeaderEntry)new InterfileHeaderEntry(tr);
        }

        public override TextHeaderEntry EmptyEntry
        {
            get { return InterfileHeaderEntry.EmptyEntry; }
        }

        protected override TextHeaderEntry CreateEntry(string s)
        {
            return new InterfileHeaderEntry(s, new string[] { });
        }

        private static DateTime ParseInterfileDateTime(string s)
        {
            DateTime returnValue;
            // The exact formats are tried first, then a general invariant-culture parse. If both
            // fail, ImageHeader.DefaultTime is returned instead of an exception being thrown.
            if (DateTime.TryParseExact(s, interfileDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out returnValue))
                return returnValue;
            else if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out returnValue))
                return returnValue;
            return ImageHeader.DefaultTime;
        }

        public DateTime GetDateTime(string s)
        {
            // Looks the key up and parses its text, with the fallback described in
            // ParseInterfileDateTime.
            string found = GetString(s, string.Empty);
            return ParseInterfileDateTime(found);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("!INTERFILE");
            sb.AppendLine(base.ToString());
            sb.AppendLine("!END OF INTERFILE");

            return sb.ToString();
        }
    }
}
