/*
 * Reads and writes images in the Analyze 7.5 layout by supplying the format-specific pieces that
 * the AnalyzeFile base class calls. Headers are read from and written to a separate header file
 * whose name comes from the base path. Scaling is kept as one global slope, and a written
 * intercept, shared by every plane.
 */
using System.IO;

namespace ValleVik.Image.Analyze
{
    /// <summary>
    /// Reader for Analyze 7.5 file format.
    /// </summary>
    public class Analyze75File : AnalyzeFile {

        /// <summary>
        /// Returns the Analyze header.
        /// </summary>
        private Analyze75Header Analyze75Header { get { return NativeHeader as Analyze75Header; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Analyze75File() : base(AnalyzeHeader.HeaderSize) { }

        /// <summary>
        /// Check the format of the file.
        /// </summary>
        /// <returns></returns>
        public static bool CheckFormat(string basePath) {
            try {
                // Any exception while opening gives false. A header that is not an Analyze75Header
                // makes the property null, and that exception is caught as well.
                Analyze75File af = new Analyze75File();
                af.OpenFile(basePath, false);
                return af.Analyze75Header.SizeOfHeader == AnalyzeHeader.HeaderSize;
            } catch {
                return false;
            }
        }

        protected override Scaling GetScalingForPlane(int i) {
            // The plane index is ignored, so every plane gets the same scaling. A slope of 0
            // becomes 1, and the intercept read back is always 0. For example, a slope of 2.5
            // gives Scaling(2.5, 0).
            double v = Analyze75Header.SclSlope;
            return new Scaling(v != 0 ? v : 1, 0);
        }

        protected override ImageFile.ImageFileType FileType {
            get { return ImageFile.ImageFileType.Analyze75; }
        }

        protected override ImageHeader CopyHeader(ImageHeader h) {
            return new Analyze75Header(h);
        }


        protected override ImageHeader ReadAnalyzeHeader(string path) {
            return new Analyze75Header(GetHeaderFile(path));
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath) {
            Analyze75Header ah;
            // A header read earlier is reused so that its other fields are kept. Otherwise a new
            // header is built from h.
            if (Analyze75Header != null) {
                ah = Analyze75Header;
            } else {
                ah = new Analyze75Header(h);
            }

            // Set scaling parameters. Analyze75File currently only supports one global scaling parameter.
            Scaling sc = s.ScalingForPlane(0);
            // Only plane 0's slope and intercept are stored, so any other per-plane scaling is
            // dropped.
            ah.SclSlope = (float)sc.Slope;
            ah.SclInter = (float)sc.Intercept;
            using (FileStream fs = new FileStream(GetHeaderFile(basePath).FullName,
                FileMode.OpenOrCreate, FileAccess.Write)) {
                ah.Write(fs);
            }
            // Try to write a sif file if requested.
            WriteSif(basePath);
            return ah;
        }

        protected override FileInfo GetHeaderFile(string basePath) {
            // The header and data files share the base name and differ only in their extension.
            return new FileInfo(GetBaseName(basePath) + HeaderFileExtension);
        }

        protected override FileInfo GetDataFile(string basePath) {
            return new FileInfo(GetBaseName(basePath) + DataFileExtension);
        }
    }
}
