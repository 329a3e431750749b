using System.IO;


namespace ValleVik.Image
{
    // Base class for file formats stored in one image file.
    public abstract class SingleFileFormat : ImageFile
    {
        // Beginning of data block.
        private int dataStart;

        // Override this to return a different file for each plane.
        protected abstract FileInfo GetDataFile(string basePath);

        // Method to get the header file for each plane.
        protected abstract FileInfo GetHeaderFile(string basePath);

        // Constructs a file set with data starting at the beginning of the file.
        protected SingleFileFormat() : this(0)
        { }

        // Construct a one file image that starts at the specified position.
        protected SingleFileFormat(int startPosition)
        {
            // A byte offset of the first plane within the data file.
            dataStart = startPosition;
        }

        // Gets the data file for the given plane.
        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            return GetDataFile(basePath);
        }

        // Gets the header file for the given plane.
        protected FileInfo GetHeaderFileForPlane(int i, string basePath)
        {
            return GetHeaderFile(basePath);
        }

        // Calculates the proper position for the plane.
        protected override int GetFilePositionForPlane(int i)
        {
            // Planes are taken as contiguous and of equal size. For example, 128x128 planes of
            // 2-byte values put plane 3 at start + 3*32768. The value size is the format's own,
            // which a written image is converted to.
            return dataStart +
                i * Header.Dimensions.PlaneSize * NativeHeader.Datatype.Encoding.BytesPerValue;
        }
    }
}
