/*
 * Defines the text headers for MicroPET image data. A shared base plugs MicroPETHeaderEntry into
 * the TextHeader parsing, both when entries are read from a reader and when they are built from a
 * string. It also turns header values into dates. A main header and per-frame headers derive from
 * it, and both write the base text followed by an end_of_header line. Frame headers also expose
 * the frame number and a scale factor, and they sort by frame.
 */
using System;
using System.Text;
using ValleVik.Common;
using System.Globalization;
using System.IO;

namespace ValleVik.Image.MicroPET
{
    abstract class MicroPETBaseHeader : TextHeader
    {
        public MicroPETBaseHeader() : base() { }
        public MicroPETBaseHeader(string f) : base(new FileInfo(f)) { }
        public MicroPETBaseHeader(TextReader tr) : base(tr) { }

        /// <summary>
        /// The fixed formats are tried first, so "Mon Jan 5 14:03:22.125 2004" matches the first
        /// pattern. If none of them fit, a general invariant-culture parse is tried, and if that
        /// also fails the result is ImageHeader.DefaultTime.
        /// </summary>
        static DateTime ParseMicroPETDateTime(string s)
        {
            DateTime ret;
            if (DateTime.TryParseExact(s, microPETDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out ret))
                return ret;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out ret))
                return ret;

            return ImageHeader.DefaultTime;
        }
        protected override TextHeaderEntry CreateEntry(TextReader tr)
        {
            return new MicroPETHeaderEntry(tr);
        }
        public DateTime GetDateTime(string s)
        {
            // A missing key yields the empty string, which fails both parses and so gives
            // ImageHeader.DefaultTime.
            string v = GetString(s, String.Empty);
             return ParseMicroPETDateTime(v);
        }
        public override TextHeaderEntry EmptyEntry
        {
            get { return MicroPETHeaderEntry.EmptyEntry; }
        }

        protected override TextHeaderEntry CreateEntry(string s)
        {
            // An entry built from a string alone carries an empty array of values.
            return new MicroPETHeaderEntry(s, new string[] {});
        }
        /// <summary>
        /// The millisecond form is tried before the seconds-only and date-only forms, and the
        /// single d accepts one- or two-digit days.
        /// </summary>
        static readonly string[] microPETDateFormats = new string[] {
"ddd MMM d HH:mm:ss.fff yyyy",
"ddd MMM d HH:mm:ss yyyy",
"ddd MMM d yyyy",
};
    }

    class MicroPETMainHeader : MicroPETBaseHeader
    {
        public MicroPETMainHeader()
            : base()
        {

        }
        public MicroPETMainHeader(TextReader tr) : base(tr)
        {
        }

        public override string Name
        {
            get { return "Main header"; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            // Closes the header text with the marker line.
            sb.AppendLine("end_of_header");
            return sb.ToString();
        }
    }



    class MicroPETFrameHeader : MicroPETBaseHeader, IComparable<MicroPETFrameHeader>
    {
        public MicroPETFrameHeader()
            : base()
        {
        }
        public MicroPETFrameHeader(TextReader tr) : base(tr)
        {
        }

        public int Frame
        {
            get
            {
                return GetInt("frame");
            }
        }

        public double ScaleFactor
        {
            get
            {
                // Uses 1 as the default when the key gives no value.
                return GetFloat("scale_factor", 1f);
            }
        }

        public override string Name
        {
            get { return "Frame " + Frame; }
        }

        /// <summary>
        /// Each frame header ends with its own marker line, as the main header does.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            sb.AppendLine("end_of_header");
            return sb.ToString();
        }

        #region IComparable<MicroPETFrameHeader> Members

        public int CompareTo(MicroPETFrameHeader other)
        {
            // A null argument ranks after this header, so nulls sort last. Otherwise headers are
            // ordered by frame number alone, and two headers with the same frame compare equal.
            if (Object.ReferenceEquals(other, null))
                return -1;

            return Frame.CompareTo(other.Frame);
        }

        #endregion
    }
}
