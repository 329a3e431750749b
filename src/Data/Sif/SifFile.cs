/*
 * Reads and writes a plain-text table of per-frame start time, end time, prompts and randoms,
 * headed by one line holding date and time, frame count, column count, version, study id and
 * isotope. ReadFile parses that line through SifHeader and the rows into a StartEndTimeSeries and
 * two count arrays. ToString and WriteFile rebuild the text from those same three members.
 * SifFile(ImageFile) and ReadDynamic instead derive the header from an image header and the
 * prompts from frame sums, with randoms left at zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ValleVik.Common;
using ValleVik.Image;

namespace ValleVik.Data.Sif
{
    /// <summary>
    /// ASCII. Begins with a header line of the form:
    /// 30/08/2005 14:08:54 161 4 1 scanid isotope
    /// (date, time, frames, columns, version, study id, isotope)
    /// 
    /// Column 1 is frame start time. Column 2 is frame end time. Column 3 is prompts. Column 4 is randoms.
    /// Times are in seconds.
    /// </summary>
    public class SifFile
    {
        public const string Extension = ".sif";

        private IStartEndTimeSeries frameTimes;
        /// <summary>
        /// Frame start and end times.
        /// </summary>
        public IStartEndTimeSeries Times
        {
            get { return frameTimes; }
            set { frameTimes = value; }
        }
        /// <summary>
        /// Prompts and Randoms are indexed by frame, in parallel with Times.
        /// </summary>
        private double[] prompts;
        public double[] Prompts
        {
            get { return prompts; }
            set { prompts = value; }
        }
        private double[] randoms;
        public double[] Randoms
        {
            get { return randoms; }
            set { randoms = value; }
        }

        /// <summary>
        /// Holds the fields of the first line, in the order ToString writes them: start, frames,
        /// columns, version, studyID, itope.
        /// </summary>
        public class SifHeader
        {
            public DateTime start = new DateTime();
            public int version = 1;
            public int frames;
            public int columns;
            public string studyID = "";
            public string itope = "";

            public SifHeader()
            {

            }
            /// <summary>
            /// Splits on runs of spaces or tabs. Tokens 0 and 1 are rejoined as date and time,
            /// tokens 2 to 4 must parse as frames, columns and version, and tokens 5 and 6 are
            /// optional.
            /// </summary>
            public SifHeader(string head)
            {
                string[] header = head.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (header.Length < 5)
                {
                    Logger.Log.Error(this, "Invalid header: missing a required field");
                }
                string time = header[0] + " " + header[1];
                // Day-first forms are tried before month-first ones, so an ambiguous stamp such as
                // 03/04 reads as day 3 of month 4. A stamp that fits no form leaves start at
                // DateTime's default value.
                string[] formats = { "dd/MM/yyyy HH:mm:ss", "d/M/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy HH:mm:ss" };
                bool st = DateTime.TryParseExact(time, formats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out this.start);
                if (!st)
                    start = new DateTime();
                // Study id and isotope are taken only when all three numbers parse. A missing
                // trailing field keeps its empty-string default.
                if (int.TryParse(header[2], out frames) && int.TryParse(header[3], out columns) && int.TryParse(header[4], out version))
                {
                    if (header.Length > 5)
                        this.studyID = header[5];
                    if (header.Length > 6)
                        this.itope = header[6];
                }
                else
                {
                    Logger.Log.Error(this, "Invalid header: invalid format");
                }
            }
            public SifHeader(DateTime s, int f, int c, int v, string id, string iso)
            {
                start = s;
                frames = f;
                columns = c;
                version = v;
                studyID = id;
                itope = iso;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(start.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                sb.Append(' ');
                sb.Append(frames);
                sb.Append(' ');
                sb.Append(columns);
                sb.Append(' ');
                sb.Append(version);
                sb.Append(' ');
                sb.Append(studyID);
                sb.Append(' ');
                sb.Append(itope);
                return sb.ToString();
            }
        }

        public SifHeader header;

        public SifFile()
            : this(0)
        {
        }
        public SifFile(int n)
        {
            header = new SifHeader();
            randoms = new double[n];
            prompts = new double[n];
        }
        /// <summary>
        /// Gives the same result as ReadDynamic(ImageFile): the header comes from the image header
        /// and the prompts from the frame sums.
        /// </summary>
        public SifFile(ImageFile imFile)
        {
            CreateHeaders(imFile.Header);
            CalculateCounts(imFile);
        }
        public void ReadFile(string filename)
        {
            string[] lines = File.ReadAllLines(filename);
            // Blank lines and lines beginning with '#' after trimming are dropped first, so
            // lines[0] is the first real line and the data rows follow it.
            lines = Array.FindAll(lines, s => { string t = s.Trim(); return t.Length != 0 && !t.StartsWith("#"); });

            if (lines.Length < 1)
                Logger.Log.Error(this, "Empty file");

            header = new SifHeader(lines[0]);

            // Only the four-column, version-1 layout is accepted.
            if (header.columns != 4 || header.version != 1)
            {
                Logger.Log.Error(this, "Unknown file format");
            }

            List<double> st = new List<double>(), et = new List<double>(), rndCounts = new List<double>(), prmptCounts = new List<double>();

            int count = 0;
            for (int l = 1; l < lines.Length; l++)
            {
                string[] str = lines[l].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                double d1, d2, d3, d4;
                // Rows with fewer than four numeric tokens are skipped and not counted, and any
                // extra tokens are ignored. Column 3 goes to prompts and column 4 to randoms.
                if (str.Length > 3 && double.TryParse(str[0], out d1) && double.TryParse(str[1], out d2) && double.TryParse(str[2], out d3) && double.TryParse(str[3], out d4))
                {
                    if (d1 > d2)
                        Logger.Log.Error(this, "Invalid data");
                    st.Add(d1);
                    et.Add(d2);
                    rndCounts.Add(d4);
                    prmptCounts.Add(d3);
                    count++;
                }
            }
            // The header's frame count is checked against the rows actually parsed, not against
            // the lines read.
            if (header.frames != count)
                Logger.Log.Error(this, "Invalid header");

            // Both time columns are taken as seconds.
            frameTimes = new StartEndTimeSeries(st.ToArray(), et.ToArray(), TimeUnit.Second);
            prompts = prmptCounts.ToArray();
            randoms = rndCounts.ToArray();
        }

        public void WriteFile(string filename)
        {
            File.WriteAllText(filename, this.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// The row count is the longest of times, prompts and randoms, and shorter arrays pad with
        /// 0. For example, 3 frame times and 5 prompt values give 5 rows, and rows 4 and 5 have
        /// start and end times of 0. The header's frames and columns fields are overwritten to
        /// match before the header is written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            double[] st = frameTimes.StartTimes.GetValues(TimeUnit.Second);
            double[] et = frameTimes.EndTimes.GetValues(TimeUnit.Second);
            int maxFrames = frameTimes.Length;
            maxFrames = (maxFrames < this.prompts.Length) ? this.prompts.Length : maxFrames;
            maxFrames = (maxFrames < this.randoms.Length) ? this.randoms.Length : maxFrames;
            header.frames = maxFrames;
            header.columns = 4;
            sb.AppendLine(header.ToString());

            for (int i = 0; i < maxFrames; i++)
            {
                double starttime = (i < st.Length) ? st[i] : 0;
                double endtime = (i < et.Length) ? et[i] : 0;
                double promptcounts = (i < prompts.Length) ? prompts[i] : 0;
                double rndcounts = (i < randoms.Length) ? randoms[i] : 0;
                // Every value is rounded to a whole number by Convert.ToInt64, which rounds halves
                // to even. So 2.5 s is written as 2, and fractional seconds and counts are lost.
                sb.AppendFormat("{0} {1} {2} {3}", Convert.ToInt64(starttime), Convert.ToInt64(endtime), Convert.ToInt64(promptcounts), Convert.ToInt64(rndcounts));
                sb.AppendLine();
            }
            return sb.ToString();
        }
        public static SifFile ReadDynamic(string fn)
        {
            ImageFile imFile = ImageFile.Open(fn, false);
            return ReadDynamic(imFile);
        }
        /// <summary>
        /// Starts from an empty file, then replaces its header, times and both arrays.
        /// </summary>
        public static SifFile ReadDynamic(ImageFile imgf)
        {
            SifFile fout = new SifFile();
            fout.CreateHeaders(imgf.Header);
            fout.CalculateCounts(imgf);
            return fout;
        }

        /// <summary>
        /// Takes the frame times directly from the image header, so durs must have at least as many
        /// entries as the image has frames. Prompts for a frame are its sum times its duration in
        /// ms times 100, divided by the voxel count. A frame shorter than 1 ms counts as 1 ms.
        /// Example: a 1000-voxel frame summing to 5000 over 2000 ms gives 5000 × 2000 × 100 / 1000
        /// = 1,000,000.
        /// </summary>
        private void CalculateCounts(ImageFile imgf)
        {
            int n = imgf.Image.Dimensions.Frames;
            this.frameTimes = imgf.Header.FrameTimes;

            double[] durs = imgf.Header.FrameTimes.Durations.GetValues(TimeUnit.Millisecond);

            randoms = new double[n];
            prompts = new double[n];

            int frameSize = imgf.Image.Dimensions.FrameSize;
            for (int i = 0; i < n; i++)
            {
                double d = durs[i];
                d = (d < 1) ? 1 : d;
                prompts[i] = imgf.Image.GetFrame(i).Sum * d * 100 / frameSize;
                randoms[i] = 0;
            }
        }

        /// <summary>
        /// Version 1 and 4 columns match what ReadFile accepts, and start is taken from the image's
        /// dose start time.
        /// </summary>
        private void CreateHeaders(ImageHeader head)
        {
            header = new SifHeader();
            header.version = 1;
            header.columns = 4;
            header.studyID = head.PatientInfo.Id;
            header.frames = head.Dimensions.Frames;
            header.start = head.DoseStartTime;
            header.itope = head.Isotope.Name;
        }
    }
}
