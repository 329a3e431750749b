// TEMPORARY (branch image only): stands in for src/Image/Dicom/DicomFile.cs while src/Image/Dicom
// waits for stubs/mDcm; deleted when Image/Dicom joins the build.
using System;
using System.IO;

namespace ValleVik.Image.Dicom
{
    public class DicomFile : ImageFile
    {
        public static bool CheckFormat(string basePath) { return false; }
        public static ImageFile CreateDicom(ImageHeader h, Image i) { throw new NotSupportedException("DICOM is not in the build yet"); }
        protected override ScalingType ScalingType => ScalingType.PlaneScaling;
        protected override ImageFileType FileType => ImageFileType.Dicom;
        protected override ImageHeader CopyHeader(ImageHeader h) { throw new NotSupportedException(); }
        protected override ImageHeader ReadHeader(string basePath) { throw new NotSupportedException(); }
        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath) { throw new NotSupportedException(); }
        protected override FileInfo GetDataFileForPlane(int i, string basePath) { throw new NotSupportedException(); }
        protected override int GetFilePositionForPlane(int i) { throw new NotSupportedException(); }
        protected override Scaling GetScalingForPlane(int i) { throw new NotSupportedException(); }
    }
}
