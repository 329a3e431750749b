/*
 * Plugs the Interfile format into ImageFile: which extensions belong to it, how to recognise it,
 * and where each plane's file, bytes and scale come from. Planes are numbered across all frames
 * and are split into a frame index and a plane within that frame. That frame's header, reached
 * through InterfileHeader, supplies the data file, start byte and quantification factor. Writing
 * gives every frame its own data file and header file, both named after the base path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValleVik.Common;
using ValleVik.Image;

namespace ValleVik.Image.Interfile
{
    public class InterfileFile : ImageFile
    {
        /// <summary>
        /// Hides the base class list, and Extensions returns this array.
        /// </summary>
        public new readonly static string[] extensions = new string[] { 
            ".hdr", 
            ".i", 
            ".img", 
            ".h33"/* interfile 3.3 spec*/ 
        };

        public const string DataFileExtension = ".i";
        public const string AltDataFileExtension = ".img";
        public const string HeaderFileExtension = ".hdr";
        public const string AltHeaderFileExtension = ".h33"; // used by interfile 3.3 file spec

        public InterfileFile()
            : base()
        {

        }

        private InterfileHeader InterfileHeader
        {
            get
            {
                return NativeHeader as InterfileHeader;
            }
        }

        /// <summary>
        /// Returns true only when the first header found begins with '!INTERFILE', ignoring case,
        /// after blank lines and lines starting with 'comment' are skipped. Any exception,
        /// including finding no header or reaching the end of the file while skipping, returns
        /// false.
        /// </summary>
        public static bool CheckFormat(string basePath)
        {
            try
            {
                List<FileInfo> headers = InterfileHeader.FindHeaderFiles(basePath);
                if (headers.Count == 0)
                    Logger.Log.Error(null, "No Interfile headers found for path " + basePath);
                using (StreamReader sr = new StreamReader(headers[0].FullName))
                {
                    string first = sr.ReadLine().Trim();
                    while (first.Length == 0 || first.StartsWith("comment", StringComparison.InvariantCultureIgnoreCase))
                        first = sr.ReadLine().Trim();
                    return first != null && first.StartsWith("!INTERFILE", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Scale factors vary per frame, which matches how GetScalingForPlane builds them.
        /// </summary>
        protected override ValleVik.Image.ScalingType ScalingType
        {
            get { return ValleVik.Image.ScalingType.FrameScaling; }
        }
        protected override ImageFileType FileType
        {
            get { return ImageFileType.Interfile; }
        }
        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new InterfileHeader(h);
        }

        public new static IList<string> Extensions
        {
            get { return extensions; }
        }

        protected override ImageHeader ReadHeader(string basePath)
        {
            return new InterfileHeader(basePath);
        }

        /// <summary>
        /// Planes are numbered across all frames. With 40 planes per frame, plane 85 is in frame 2
        /// and is read from that frame's data file. A frame being written that has no data file
        /// yet gets "&lt;base&gt;_frame&lt;N&gt;.i".
        /// </summary>
        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            string basedir = Path.GetDirectoryName(Path.GetFullPath(basePath));
            Dimensions dim = Header.Dimensions;
            int frame = i / dim.Planes;
            InterfileFrameHeader fh = this.InterfileHeader.GetFrameHeader(frame);
            if (fh.DataFile == null)
                fh.DataFile = new FileInfo(basePath + "_frame" + fh.Frame + InterfileFile.DataFileExtension);
            string datafile = fh.DataFile.Name;
            // Only the data file's name is kept. The file is looked for in the base path's
            // directory, whatever directory the frame header names.
            return new FileInfo(basedir + Path.DirectorySeparatorChar + datafile);
        }

        protected override int GetFilePositionForPlane(int i)
        {
            Dimensions dim = Header.Dimensions;
            int frame = i / dim.Planes;
            int planeInFrame = i % dim.Planes;
            // The offset is the frame's start byte plus all the planes before this one in the
            // frame. With 40 planes of 128×128 two-byte values, plane 85 is plane 5 of frame 2 and
            // starts 5 × 16384 × 2 = 163840 bytes after that frame's start byte.
            return this.InterfileHeader.GetFrameHeader(frame).StartByte + (planeInFrame * dim.PlaneSize * InterfileHeader.Datatype.Encoding.BytesPerValue);
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            // The slope is the combined correction coefficient times the frame's quantification
            // factor. When a calibration header exists, it is also multiplied by the calibration
            // for this plane's position within its frame. The intercept is always 0.
            double coeff = ImageCorrection.CombinedCorrection(this.InterfileHeader.Corrections, false).Coefficient;

            Dimensions dim = Header.Dimensions;
            int frame = i / dim.Planes;
            int planeInFrame = i % dim.Planes;
            coeff *= this.InterfileHeader.GetFrameHeader(frame).QuantificationFactor;
            if (this.InterfileHeader.CalibrationHeader != null)
            {
                coeff *= this.InterfileHeader.CalibrationHeader.GetPlaneCalibration(planeInFrame);
            }

            return new Scaling(coeff, 0d);
        }

        /// <summary>
        /// Reuses the header already read when there is one. Each frame header is rewritten to
        /// point at "&lt;base&gt;_frame&lt;N&gt;.i", given the slope its data were written with, and
        /// saved beside it as "&lt;base&gt;_frame&lt;N&gt;.i.hdr".
        /// </summary>
        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            InterfileHeader ih;
            if (this.InterfileHeader != null)
                ih = this.InterfileHeader;
            else
                ih = new InterfileHeader(h);

            foreach (InterfileFrameHeader hF in ih.FrameHeaders)
            {
                hF.DataFile = new FileInfo(basePath + "_frame" + hF.Frame + InterfileFile.DataFileExtension);
                // Each frame's slope is read from its first plane, at index frame × planes, so one
                // factor is kept per frame.
                hF.QuantificationFactor = s.ScalingForPlane(hF.Frame * ih.Dimensions.Planes).Slope;
                using (StreamWriter sw = new StreamWriter(hF.DataFile.FullName + InterfileFile.HeaderFileExtension, false))
                {
                    sw.Write(hF.ToString());
                }
            }

            return ih;
        }
    }
}
