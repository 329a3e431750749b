using System.IO;

using ValleVik.Common;

namespace ValleVik.Image.MicroPET
{
    /// <summary>
    /// Represents a MicroPET (Siemens Molecular Systems) ".img.hdr" textual 
    /// header format
    /// </summary>
    public class MicroPETFile : SingleFileFormat
    {

        public const string DataFileExtension = ".img";
        public const string HeaderFileExtension = ".img.hdr";

        public MicroPETFile()
            : base()
        {
        }

        /// <summary>
        /// Checks if a given file has the MicroPET format
        /// </summary>
        /// <param name="basePath">Base path</param>
        /// <returns>True if the header has the required MicroPET entries</returns>
        public static bool CheckFormat(string basePath)
        {
            // Any failure to open or parse the header is treated as not this format.
            try
            {
                MicroPETFile unknownFormat = new MicroPETFile();
                using (StreamReader headerFile = new StreamReader(unknownFormat.GetHeaderFile(basePath).FullName))
                {
                    MicroPETHeader unknownHeader = new MicroPETHeader(headerFile);
                    // All four main header entries must be present for the file to count as
                    // MicroPET.
                    return (
                        !unknownHeader.MainHeader.GetEntry("version").IsEmpty &&
                        !unknownHeader.MainHeader.GetEntry("manufacturer").IsEmpty &&
                        !unknownHeader.MainHeader.GetEntry("model").IsEmpty &&
                        !unknownHeader.MainHeader.GetEntry("modality").IsEmpty
                        );
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// MicroPET files have per-frame correction factors
        /// Volumes are scaled based on the frame's base units and
        /// correction factor values.
        /// </summary>
        protected override ScalingType ScalingType
        {
            get
            {
                return ValleVik.Image.ScalingType.FrameScaling;
            }
        }

        protected override ImageFileType FileType
        {
            get
            {
                return ImageFileType.MicroPET;
            }
        }

        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new MicroPETHeader(h);
        }

        protected override ImageHeader ReadHeader(string path)
        {

            using (StreamReader hr = new StreamReader(GetHeaderFile(path).FullName))
            {
                return new MicroPETHeader(hr);
            }
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            MicroPETHeader mph;
            // The native header is reused when it already is a MicroPET header.
            if (MicroPETHeader != null)
                mph = MicroPETHeader;
            else
                mph = new MicroPETHeader(h);

            // Each frame's scale factor is the slope its data were written with, less the header's
            // corrections that the reader multiplies in again, and converted from the image's unit
            // to the header's (kBq/ml to Bq/cc multiplies by 1000).
            double corrections = ImageCorrection.CombinedCorrection(mph.Corrections, false).Coefficient / Unit.ConvertValue(Header.Dataunit, mph.Dataunit, 1, 1);
            for (int f = 0; f < mph.Dimensions.Frames; f++)
            {
                mph.GetFrameHeader(f).SetValue("scale_factor", s.ScalingForPlane(f * mph.Dimensions.Planes).Slope / corrections);
            }
            // The header text file is overwritten, not appended to.
            using (StreamWriter writer = new StreamWriter(GetHeaderFile(basePath).FullName, false))
            {
                writer.Write(mph.ToString());
            }

            return mph;
        }

        private MicroPETHeader MicroPETHeader
        {
            get
            {
                return NativeHeader as MicroPETHeader;
            }
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            double scaleFactor = ImageCorrection.CombinedCorrection(MicroPETHeader.Corrections, false).Coefficient;

            // Planes are counted across frames, so integer division gives the frame; with 63
            // planes per frame, plane 130 is in frame 2.
            int frameIndex = i / Header.Dimensions.Planes;

            scaleFactor *= MicroPETHeader.GetFrameHeader(frameIndex).ScaleFactor;

            // Scale combines the overall correction coefficient with the frame factor; the offset
            // is always 0.
            return new Scaling(scaleFactor, 0.0);
        }


        protected override FileInfo GetDataFile(string basePath)
        {
            return new FileInfo(GetBaseName(basePath) + DataFileExtension);
        }

        protected override FileInfo GetHeaderFile(string basePath)
        {
            return new FileInfo(GetBaseName(basePath) + HeaderFileExtension);
        }


        public static System.Collections.Generic.IList<string> Extensions
        {
            get
            {
                // A new array is returned on each call, header extension first.
                return new string[] { HeaderFileExtension, DataFileExtension };
            }
        }
    }

}
