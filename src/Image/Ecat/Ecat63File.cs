using System;
using System.Collections.Generic;
using System.IO;

namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// ECAT 6.3: little-endian blocks with VAX floats and one matrix, with its own subheader and
    /// scale factor, per plane.
    /// </summary>
    public class Ecat63File : EcatFile
    {
        private IList<int> filePositions;

        private Ecat63Header EcatHeader
        {
            get { return NativeHeader as Ecat63Header; }
        }

        /// <summary>
        /// ECAT 6.3 has no magic number, so the main header's codes and the first directory block
        /// are checked. Never throws; any failure means "not ECAT 6.3".
        /// </summary>
        public static bool CheckFormat(string basePath)
        {
            try
            {
                FileInfo fi = new FileInfo(basePath);
                if (fi.Length < 2 * EcatBlock.BlockSize)
                    return false;
                Ecat63MainHeader mh = new Ecat63MainHeader(fi);
                if (mh.EcatFormat.StartsWith(Ecat7File.Ecat7MagicNr, StringComparison.InvariantCultureIgnoreCase) ||
                    mh.DataType < 1 || mh.DataType > 7 || mh.FileType < 1 || mh.FileType > 7 || mh.NumPlanes <= 0)
                    return false;
                EcatMatrixDirectory.EcatDirectoryBlock db = new EcatMatrixDirectory.EcatDirectoryBlock(fi, 2, ByteOrder.LittleEndian);
                return db.UsedEntries > 0 && db.FreeEntries + db.UsedEntries == 31;
            }
            catch
            {
                return false;
            }
        }

        protected override ScalingType ScalingType
        {
            get { return ScalingType.PlaneScaling; }
        }

        protected override ImageFile.ImageFileType FileType
        {
            get { return ImageFile.ImageFileType.Ecat63; }
        }

        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new Ecat63Header(h);
        }

        protected override ImageHeader ReadHeader(string path)
        {
            return new Ecat63Header(path);
        }

        /// <summary>
        /// Each plane's subheader gets the slope its data were written with.
        /// </summary>
        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            Ecat63Header writeHeader = EcatHeader ?? new Ecat63Header(h);
            for (int i = 0; i < writeHeader.Dimensions.TotalPlanes; i++)
            {
                writeHeader.GetImageHeader(i).QuantScale = (float)s.ScalingForPlane(i).Slope;
            }
            using (FileStream fs = new FileStream(
                GetDataFileForPlane(0, basePath).FullName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                writeHeader.Write(fs);
            }
            return writeHeader;
        }

        /// <summary>
        /// The matrices sorted by frame and plane are the planes in order.
        /// </summary>
        protected override int GetFilePositionForPlane(int i)
        {
            if (filePositions == null)
            {
                filePositions = new List<int>(EcatHeader.MatrixDirectory.GetMatrixPositions());
            }
            return filePositions[i];
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            return new Scaling(EcatHeader.GetImageHeader(i).ScaleFactor, 0.0);
        }
    }
}
