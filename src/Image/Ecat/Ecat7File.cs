/*
 * Supplies the ECAT 7 parts of an EcatFile: a format check, reading, copying and writing the
 * header, and byte offsets and scaling for each plane. Plane indices run across all frames, and
 * each frame (one matrix) holds Dimensions.Planes planes, so a plane index is split into frame and
 * plane-within-frame to find both its offset and its scale.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ValleVik.Image.Ecat
{
    public class Ecat7File : EcatFile
    {

        public static ByteOrder Ecat7ByteOrder = ByteOrder.BigEndian;
        public const string Ecat7MagicNr = "MATRIX7";

        private IList<int> filePositions;

        private Ecat7Header EcatHeader
        {
            get { return NativeHeader as Ecat7Header; }
        }

        /// <summary>
        /// Any exception while reading the main header gives false, so missing or unreadable files
        /// count as not ECAT 7; the magic number is matched as a prefix, regardless of case.
        /// </summary>
        public static bool CheckFormat(string basePath)
        {
            try
            {
                Ecat7MainHeader eh = new Ecat7MainHeader(new FileInfo(basePath));
                return eh.MagicNumber.StartsWith(Ecat7MagicNr,
                    StringComparison.InvariantCultureIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        protected override ScalingType ScalingType
        {
            get { return ScalingType.FrameScaling; }
        }

        protected override ImageFile.ImageFileType FileType
        {
            get { return ImageFile.ImageFileType.Ecat7; }
        }

        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new Ecat7Header(h);
        }

        protected override ImageHeader ReadHeader(string path)
        {
            return new Ecat7Header(path);
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            Ecat7Header writeHeader = EcatHeader ?? new Ecat7Header(h);
            // Each frame's subheader gets the slope its data were written with.
            for (int f = 0; f < writeHeader.Dimensions.Frames; f++)
            {
                // Frame f starts at plane f * Planes, so that plane's slope becomes the scale for
                // the whole frame.
                writeHeader.GetImageHeader(f).ScaleFactor = (float)s.ScalingForPlane(f * writeHeader.Dimensions.Planes).Slope;
            }
            // OpenOrCreate does not truncate, so bytes of the data file past the written header
            // stay as they were.
            using (FileStream fs = new FileStream(
                GetDataFileForPlane(0, basePath).FullName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                writeHeader.Write(fs);
            }
            return writeHeader;
        }

        protected override int GetFilePositionForPlane(int i)
        {
            if (filePositions == null)
            {
                // Matrix offsets are read once and cached, indexed by frame.
                filePositions = new List<int>(EcatHeader.MatrixDirectory.GetMatrixPositions());
            }
            // E.g. Planes = 47 and i = 50 give matrix 1 and plane 3, at 3 × PlaneSize ×
            // BytesPerValue bytes past the start of matrix 1.
            int matrix = i / EcatHeader.Dimensions.Planes;
            int plane = i % EcatHeader.Dimensions.Planes;
            return filePositions[matrix] +
                plane * EcatHeader.Dimensions.PlaneSize * EcatHeader.Datatype.Encoding.BytesPerValue;
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            int matrix = i / EcatHeader.Dimensions.Planes;
            double scale = EcatHeader.GetImageHeader(matrix).ScaleFactor;

            double calibFactor = EcatHeader.MainHeader.CalibrationFactor;
            // A factor of zero or below is ignored; e.g. frame scale 0.5 with factor 2 gives slope
            // 1.0, and the intercept is 0.
            if (calibFactor > 0.0)
            {
                scale *= calibFactor;
            }
            return new Scaling(scale, 0.0);
        }
    }
}
