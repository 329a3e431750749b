using System.IO;

using ValleVik.Common;


namespace ValleVik.Image.RawFormat
{
    /// <summary>
    /// Implements a generic raw image file. This format
    /// can read any input file as long as a header
    /// can be constructed
    /// </summary>
    public class RawImageFile : ImageFile
    {
        /// <summary>
        /// The header text is kept beside the data file, named after it plus this extension.
        /// </summary>
        public const string HeaderFileExtension = ".hdr";

        private RawImageHeader RawHeader
        {
            get
            {
                return this.NativeHeader as RawImageHeader;
            }
        }

        /// <summary>
        /// Raw image files do not contain scaling in the file
        /// </summary>
        protected override ScalingType ScalingType
        {
            get
            {
                return ValleVik.Image.ScalingType.None;
            }
        }

        /// <summary>
        /// The format is RawImage
        /// </summary>
        protected override ImageFileType FileType
        {
            get
            {
                return ValleVik.Image.ImageFile.ImageFileType.RawImage;
            }
        }


        /// <summary>
        /// Produce a raw header when copying
        /// </summary>
        /// <param name="h">Base that is read from another format</param>
        /// <returns>An adjusted converted copy</returns>
        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new RawImageHeader(h);
        }

        protected override ImageHeader ReadHeader(string path)
        {
            return new RawImageHeader(path + HeaderFileExtension);
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            RawImageHeader rh;

            // An existing raw header from this file is reused; otherwise one is built from the
            // given header.
            if (RawHeader != null)
                rh = RawHeader;
            else
                rh = new RawImageHeader(h);

            rh.WriteHeader(basePath + HeaderFileExtension);
            return rh;
        }

        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            // All planes are read from the same file at basePath.
            return new FileInfo(basePath);
        }

        protected override int GetFilePositionForPlane(int i)
        {
            // Byte offset = DataStart + plane index * values per plane * bytes per value; with a
            // 128x128 plane of 2-byte values, plane 3 starts at DataStart + 98304.
            return RawHeader.DataStart + i * RawHeader.Dimensions.PlaneSize * RawHeader.Datatype.Encoding.BytesPerValue;
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            return this.RawHeader.Scale;
        }



    }

}
