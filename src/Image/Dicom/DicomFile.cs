using System;
using ValleVik.Common;
using mDcm;
using mDcm.Data;
using System.IO;
using mDcm.IO;


namespace ValleVik.Image.Dicom
{
    /// <summary>
    /// Image file stored as one DICOM file per slice; slice details and pixel offsets come from the
    /// per-slice headers held in the DicomHeader.
    /// </summary>
    public class DicomFile : ImageFile
    {
        /// <summary>
        /// Returns false instead of throwing when the checker fails, so callers can probe unknown
        /// paths for the format.
        /// </summary>
        public static bool CheckFormat(string basePath)
        {
            DicomFileChecker dc = new DicomFileChecker();
            try
            {
                return dc.IsDicomDir(basePath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the complete file to the specified path.
        /// The base path is used as prefix for all files belonging to the image.
        /// </summary>
        /// <param name="basePath">File prefix</param>
        public override void WriteFile(string basePath)
        {
            // Missing header or image is only logged; the code below then uses Header directly, so
            // a null header still fails there.
            if (Header == null)
            {
                Logger.Log.Error(this, "File write failed: image header is missing");
            }
            if (Image == null)
            {
                Logger.Log.Error(this, "File write failed: image is missing");
            }

            // Reuses the native DICOM header when the file was read or created as DICOM; otherwise
            // one is built from the generic header.
            DicomHeader h = DicomHeader;
            if (h == null)
            {
                h = new DicomHeader(Header);
            }

            IOProgressEventArgs progress = new IOProgressEventArgs(0, "Writing Dicom image", IOProgressEventArgs.OperationType.Write);
            // Each slice adds an equal share so the total reaches 1.0 after the last slice, e.g.
            // 40 planes give 0.025 per slice.
            float progSize = 1.0f / Header.Dimensions.TotalPlanes;
            // enumerate through slices
            foreach (DicomSliceHeader slice in h.PlaneHeaders)
            {
                // Slice files are named basePath + "_" + the 1-based DICOM index padded to six
                // digits, e.g. slice index 7 gives "_000007".
                string filename = "_" + slice.DcmSliceIndex.ToString().PadLeft(6, '0');
                FileInfo newFile = new FileInfo(basePath + filename);

                // Writing a slice also records its file and pixel data position, which later reads
                // of that slice depend on.
                slice.WriteToFile(h, Image, newFile);
                progress.percent += progSize;
                RaiseProgressEvent(this, progress);

            }

            // A final event with status Ready tells listeners that writing has finished.
            progress.Status = IOProgressEventArgs.OperationStatus.Ready;
            RaiseProgressEvent(this, progress);

        }

        #region Factory

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="gh">An image header to use as basis for this image</param>
        /// <param name="studyUid">The study UID to use for this image</param>
        /// <param name="seriesUid">The series UID to use for this image</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(GenericHeader gh, string studyUid, string seriesUid)
        {
            // The new image gets the header's dimensions and data type, so the header needs no
            // adjusting afterwards.
            Image i = new Image(gh.Dimensions, gh.Datatype);

            return CreateDicom(gh, i, studyUid, seriesUid);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="gh">An image header to use as basis for this image</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(GenericHeader gh)
        {
            Image i = new Image(gh.Dimensions, gh.Datatype);

            return CreateDicom(gh, i);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="gh">An image header to use as basis for this image</param>
        /// <param name="img">An image to link to this file</param>
        /// <param name="studyUid">The study UID to use for this image</param>
        /// <param name="seriesUid">The series UID to use for this image</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(GenericHeader gh, Image img, string studyUid, string seriesUid)
        {
            GenericHeader h;
            // The caller's header is copied before its dimensions are replaced, so the caller's
            // object is not changed.
            if (!gh.Dimensions.Equals(img.Dimensions))
            {
                h = new GenericHeader(gh);
                h.Dimensions = img.Dimensions;
            }
            else
            {
                h = gh;
            }
            // The data type is set on h, which may be the caller's own header when the dimensions
            // already matched.
            if (!h.Datatype.Equals(img.DataType))
            {
                h.Datatype = img.DataType;
            }
            DicomHeader dh = new DicomHeader(h, studyUid, seriesUid);
            return CreateDicom(dh, img);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="ih">An image header to use as basis for this image</param>
        /// <param name="img">An image to link to this file</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(ImageHeader ih, Image img)
        {
            GenericHeader gh = new GenericHeader(ih);
            return CreateDicom(gh, img);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="gh">An image header to use as basis for this image</param>
        /// <param name="img">An image to link to this file</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(GenericHeader gh, Image img)
        {
            GenericHeader h;
            // Same adjustment as the overload with UIDs; here the DicomHeader chooses its own
            // study and series UIDs.
            if (!gh.Dimensions.Equals(img.Dimensions))
            {
                h = new GenericHeader(gh);
                h.Dimensions = img.Dimensions;
            }
            else
            {
                h = gh;
            }
            if (!h.Datatype.Equals(img.DataType))
            {
                h.Datatype = img.DataType;
            }
            DicomHeader dh = new DicomHeader(h);
            return CreateDicom(dh, img);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="gh">An image header to use as basis for this image</param>
        /// <param name="img">An image to link to this file</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(IImageHeader gh, Image img)
        {
            GenericHeader h;
            // Always copies first, so the caller's header is never changed here.
            h = new GenericHeader(gh);
            if (!h.Dimensions.Equals(img.Dimensions))
            {
                h.Dimensions = img.Dimensions;
            }
            if (!h.Datatype.Equals(img.DataType))
            {
                h.Datatype = img.DataType;
            }
            DicomHeader dh = new DicomHeader(h);
            return CreateDicom(dh, img);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="dh">A Dicom header to use as basis for this image</param>
        /// <param name="img">An image to link to this file</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(DicomHeader dh, Image img)
        {
            // The DICOM header is both the native header and the generic header, so the
            // DicomHeader property finds it.
            return new DicomFile() { nativeHeader = dh, Header = dh, Image = img };
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="img">An image to link to this file</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(Image img)
        {
            GenericHeader gh = new GenericHeader(img.Dimensions, img.DataType);
            return CreateDicom(gh, img);
        }

        /// <summary>
        /// Creates a new Dicom.
        /// </summary>
        /// <param name="img">An image to link to this file</param>
        /// <param name="studyUid">The study UID to use for this image</param>
        /// <param name="seriesUid">The series UID to use for this image</param>
        /// <returns>A reference to the newly created image instance</returns>
        public static DicomFile CreateDicom(Image img, string studyUid, string seriesUid)
        {
            GenericHeader gh = new GenericHeader(img.Dimensions, img.DataType);
            return CreateDicom(gh, img, studyUid, seriesUid);
        }

        /// <summary>
        /// Creates a new Dicom with given dimensions and encoding, but no data.
        /// </summary>
        /// <param name="d">Specified image dimensions</param>
        /// <param name="e">Specified image pixel encoding</param>
        /// <param name="studyUid">The study UID to use for this image</param>
        /// <param name="seriesUid">The series UID to use for this image</param>
        /// <returns></returns>
        public static DicomFile CreateDicom(Dimensions d, DataEncoding e, string studyUid, string seriesUid)
        {
            // Relies on DataEncoding values mapping one-to-one to DataType values through the
            // cast.
            return CreateDicom(new GenericHeader(d, (DataType)e), studyUid, seriesUid);
        }

        /// <summary>
        /// Creates a new Dicom with given dimensions and encoding, but no data.
        /// </summary>
        /// <param name="d">Specified image dimensions</param>
        /// <param name="e">Specified image pixel encoding</param>
        /// <returns></returns>
        public static DicomFile CreateDicom(Dimensions d, DataEncoding e)
        {
            return CreateDicom(new GenericHeader(d, (DataType)e));
        }

        #endregion Factory


        #region Class attributes

        /// <summary>
        /// Null when the native header is not a DicomHeader, e.g. before a header has been read or
        /// created.
        /// </summary>
        private DicomHeader DicomHeader
        {
            get
            {
                return NativeHeader as DicomHeader;
            }
        }

        public DcmDataset BaseDataSet
        {
            get
            {
                if (DicomHeader == null) return null;
                return DicomHeader.BaseDataSet;
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// DICOM stores rescale slope and intercept per slice, so scaling is applied per plane.
        /// </summary>
        protected override ScalingType ScalingType
        {
            get
            {
                return ScalingType.PlaneScaling;
            }
        }

        protected override ImageFileType FileType
        {
            get
            {
                return ImageFileType.Dicom;
            }
        }

        protected override ImageHeader CopyHeader(ImageHeader h)
        {
            return new DicomHeader(h);
        }

        protected override ImageHeader ReadHeader(string basePath)
        {
            return new DicomHeader(basePath);
        }

        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {

            // Unlike WriteFile, scaling comes from the given scaling object per plane index, in
            // the order of PlaneHeaders.
            DicomHeader dh = DicomHeader;
            if (dh == null)
            {
                dh = new DicomHeader(h);
            }

            // enumerate through slices
            int i = 0;
            foreach (DicomSliceHeader slice in dh.PlaneHeaders)
            {
                string filename = "_" + slice.DcmSliceIndex.ToString().PadLeft(6, '0');
                slice.SliceScaling = s.ScalingForPlane(i);
                DcmPixelData px = new DcmPixelData(dh.BaseDataSet);
                px.PixelDataElement = DcmElement.Create(DicomTags.PixelData);

                // Each slice is written from its own clone of the base dataset; the local pixel
                // object built above is not used.
                slice.WriteToFile(dh, Image, new FileInfo(basePath + filename));

                i++;
            }

            // Frees the static conversion buffers shared by every slice write.
            DicomSliceHeader.ClearBuffers();

            return dh;
        }

        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            // basePath is a folder or a folder and file-name prefix, as DicomHeader reads it.
            string dataDir = Directory.Exists(basePath) ? basePath : Path.GetDirectoryName(basePath);
            // The slice file name comes from its header, but the directory comes from basePath, so
            // files may be moved as a set.
            return new FileInfo(Path.Combine(dataDir, DicomHeader.GetPlaneHeader(i).UnderlyingFile.Name));
        }

        protected override int GetFilePositionForPlane(int i)
        {
            // Throws OverflowException when the pixel data starts beyond int range, i.e. past
            // about 2 GB.
            return checked((int)DicomHeader.GetPlaneHeader(i).PixelDataStreamPosition);
        }

        protected override Scaling GetScalingForPlane(int i)
        {
            return DicomHeader.GetPlaneHeader(i).SliceScaling;
        }
        #endregion
    }
}
