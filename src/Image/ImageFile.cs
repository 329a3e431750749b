/*
 * Serves as the base for reading and writing image formats. A subclass supplies header parsing and
 * writing, plus the data file, byte offset and scaling of each plane, while this class drives the
 * flow. Opening detects or takes a format, reads the header into Header and nativeHeader, then
 * builds an Image whose planes point into the files, loading the data only when asked. Writing
 * copies the header into the native form, converts the encoding if needed, writes the planes and
 * then writes the header with the scaling that the rescale produced. Progress from any instance
 * goes to one static event shared by all formats.
 */
using System.Collections.Generic;
using System.IO;
using ValleVik.Common;
using static ValleVik.Common.Logger;
using ValleVik.Image.Analyze;
using ValleVik.Data.Sif;

namespace ValleVik.Image
{
    public abstract class ImageFile
    {
        private static object eventLock = new object();
        /// <summary>
        /// One handler list shared by every ImageFile and subclass; it is changed and read only
        /// under eventLock.
        /// </summary>
        private static IOProcessEventHandler iop;
        
        public static event IOProcessEventHandler IOProgress
        {
            add
            {
                lock (eventLock)
                {
                    iop += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    iop -= value;
                }
            }
        }

        /// <summary>
        /// BitMap can only be read; it is also what GetFileType returns when no other format
        /// matches.
        /// </summary>
        public enum ImageFileType : byte
        {
            Analyze75,
            Dicom,
            Ecat63,
            Ecat7,
            Interfile,
            MicroPET,
            Nifti,
            RawImage,
            BitMap
        }

        /// <summary>
        /// These are the format hooks. Each subclass reports its scaling style and type, copies,
        /// reads and writes headers, and maps a plane index to its file, byte position and scaling.
        /// </summary>
        protected abstract ScalingType ScalingType { get; }
        protected abstract ImageFileType FileType { get; }
        protected abstract ImageHeader CopyHeader(ImageHeader h);
        protected abstract ImageHeader ReadHeader(string basePath);
        protected abstract ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath);
        protected abstract FileInfo GetDataFileForPlane(int i, string basePath);
        protected abstract int GetFilePositionForPlane(int i);
        protected abstract Scaling GetScalingForPlane(int i);

        private IList<string> Extensions { get { return GetExtension(FileType); } }

        private ImageHeader header;

        private Image image;
        public Image Image { get {return image; } set { image = value; } }

        public ImageHeader Header { get { return header; } set { header = value; } }

        /// <summary>
        /// Rescales the image once up front, then visits the planes frame by frame, so the plane
        /// index runs from 0 to Frames * Planes - 1. Progress rises by 1/TotalPlanes per plane; 20
        /// frames of 63 planes give a step of about 0.00079. A final Ready event follows, all
        /// streams are closed, and the scaling is returned for WriteHeader.
        /// </summary>
        private IImageScaling WriteByPlane(ImageHeader h, Image imgs, string path)
        {
            IOProgressEventArgs e = new IOProgressEventArgs(0, FileType.ToString(), IOProgressEventArgs.OperationType.Write);
            float step = 1f / h.Dimensions.TotalPlanes;
            IImageScaling ret = imgs.Rescale(ScalingType, UsesInterceptForScaling);

            int planeNo = 0;

            for (int i = 0; i < h.Dimensions.Frames; i++)
            {
                for (int j = 0; j < h.Dimensions.Planes; j++)
                {
                    imgs.GetPlane(planeNo);
                    // SetFile re-targets the plane to the output file, its offset and the header's
                    // datatype before WritePlaneToFile uses it.
                    imgs.SetFile(planeNo, GetDataFileForPlane(planeNo, path), GetFilePositionForPlane(planeNo), h.Datatype);
                    imgs.WritePlaneToFile(planeNo);
                    planeNo++;
                    
                    e.percent += step;
                    RaiseProgressEvent(this, e);
                }
            }
            e.Status = IOProgressEventArgs.OperationStatus.Ready;
            RaiseProgressEvent(this, e);
            imgs.CloseAllStreams();
            return ret;
        }

        private void RedirectStore(Image imgs, string path)
        {
            // Points each plane at the file and offset that the subclass gives for this path.
            for (int i = 0; i < Header.Dimensions.TotalPlanes; i++)
            {
                imgs.SetFile(i, GetDataFileForPlane(i, path), GetFilePositionForPlane(i), Header.Datatype);
            }
        }

        private void SetScaling(Image imgs)
        {
            for (int i = 0; i < Header.Dimensions.TotalPlanes; i++)
            {
                Scaling s = GetScalingForPlane(i);
                imgs.SetScalingByPlane(i, s);
            }
        }

        /// <summary>
        /// Requires Header to be set, because the store is sized from Header.Dimensions and
        /// Header.Datatype. The store's own progress events are forwarded to the static event.
        /// </summary>
        private Image CreateStore(string path)
        {
            Image imgs = new Image(Header.Dimensions, Header.Datatype);
            RedirectStore(imgs, path);
            SetScaling(imgs);
            imgs.IOProgress += RaiseProgressEvent;
            return imgs;
            
        }

        protected static void RaiseProgressEvent(object sender, IOProgressEventArgs e)
        {
            // The handler list is copied under the lock and invoked outside it, so handlers run
            // without holding eventLock, and later add or remove calls don't change this
            // invocation.
            IOProcessEventHandler v;
            lock (eventLock)
            {
                v = iop;
            }
            if (v != null)
                v(sender, e);
        }


        /// <summary>
        /// Set to the header that was read by OpenFile, and to the format-specific copy by
        /// WriteFile.
        /// </summary>
        protected ImageHeader nativeHeader;
        protected ImageHeader NativeHeader => nativeHeader;

        protected Data.Sif.SifFile ReadSif(string basePath)
        {
            // The sidecar path is the base name from GetBaseName plus .sif; null is returned when
            // that file is absent.
            string sifPath = GetBaseName(basePath) + ".sif";
            if (File.Exists(sifPath))
            {

                SifFile sif = new SifFile();
                sif.ReadFile(sifPath);
                return sif;
            }
            return null;
        }

        protected void WriteSif(string basePath)
        {
            // Only dynamic acquisitions get a sidecar; other acquisitions write nothing here.
            if (Header.AcquisitionType == AcquisitionType.Dynamic)
            {
                SifFile sif = new SifFile(this);
                sif.WriteFile(GetBaseName(basePath) + ".sif");
            }
        }

        
        protected string GetBaseName(string basePath)
        {
            return FileUtils.StripExtensions(basePath, Extensions);
        }

        /// <summary>
        /// Passed to Rescale when writing; a format overrides it to allow an intercept in its
        /// scaling.
        /// </summary>
        protected virtual bool UsesInterceptForScaling { get { return false; } }

        protected virtual void ReadImageData(string basePath, bool readAllData)
        {
            // The store is always built; readAllData decides whether the pixel data is loaded now
            // or left in the files.
            image = CreateStore(basePath);
            if (readAllData)
            {
                image.Load();
            }
        }

        public static ImageFile Create(Image img, ImageFileType format)
        {
            GenericHeader hdr = new GenericHeader(img.Dimensions, img.DataType);
            return Create(hdr, img, format);
        }

        public static ImageFile Create(Dimensions d, DataEncoding e, ImageFileType format)
        {
            GenericHeader hdr = new GenericHeader(d, e);
            Image img = new Image(d, e);
            return Create(hdr, img, format);
        }

        public static ImageFile Create(IImageHeader hdr, Image img, ImageFileType format)
        {
            return Create(new GenericHeader(hdr), img, format);
        }

        /// <summary>
        /// All Create overloads end here with a GenericHeader. DICOM returns whatever CreateDicom
        /// builds and skips the Header and Image assignment below. BitMap is not listed, so it
        /// reaches the default and throws.
        /// </summary>
        public static ImageFile Create(ImageHeader hdr, Image img, ImageFileType format)
        {
            ImageFile im = null;
            switch (format)
            {
                case ImageFileType.Analyze75: im = new Analyze.Analyze75File(); break;
                case ImageFileType.Nifti: im = new Analyze.NiftiFile(); break;

                case ImageFileType.Ecat63: im = new Ecat.Ecat63File(); break;
                case ImageFileType.Ecat7: im = new Ecat.Ecat7File(); break;

                case ImageFileType.MicroPET: im = new MicroPET.MicroPETFile(); break;
                case ImageFileType.Interfile: im = new Interfile.InterfileFile(); break;
                case ImageFileType.RawImage: im = new RawFormat.RawImageFile(); break;
                case ImageFileType.Dicom: return Dicom.DicomFile.CreateDicom(hdr, img);
                default: throw new JALTETORException("Unknown file type");

            }
            im.Header = hdr;
            im.Image = img;
            return im;
        }

        /// <summary>
        /// Open a file and read both the header and all image data.
        /// </summary>
        /// <param name="basePath">path to the header file to read</param>
        /// <returns>An ImageFile for the file</returns>
        public static ImageFile Read(string basePath)
        {
            return Open(basePath, true);
        }

        /// <summary>
        /// Open a file but only read the header, do not load any image data.
        /// </summary>
        /// <param name="basePath">path to the header file to read</param>
        /// <returns>An ImageFile for the file</returns>
        public static ImageFile Open(string basePath)
        {
            return Open(basePath, false);
        }

        /// <summary>
        /// The type only decides which subclass is created; RawImage and any unlisted value open as
        /// raw images.
        /// </summary>
        public static ImageFile Open(string basePath, bool readAllData, ImageFileType t)
        {
            ImageFile r = null;
            switch (t)
            {
                case ImageFileType.Analyze75: r = new Analyze.Analyze75File(); break;
                case ImageFileType.Nifti: r = new Analyze.NiftiFile(); break;
                case ImageFileType.Ecat7: r = new Ecat.Ecat7File(); break;
                case ImageFileType.Ecat63: r = new Ecat.Ecat63File(); break;
                case ImageFileType.Interfile: r = new Interfile.InterfileFile(); break;
                case ImageFileType.Dicom: r = new Dicom.DicomFile(); break;
                case ImageFileType.MicroPET: r = new MicroPET.MicroPETFile(); break;
                case ImageFileType.BitMap: r = new ValleVik.Image.JPEG.JpegImageFile(); break;
                case ImageFileType.RawImage:
                default:
                    r = new RawFormat.RawImageFile(); break;
            }
            r.OpenFile(basePath, readAllData);
            return r;
        }

        public static ImageFile Open(string basePath, bool readAllData)
        {
            // The format is chosen by the content checks in GetFileType.
            return Open(basePath, readAllData, GetFileType(basePath));
        }

        public void OpenFile(string basePath, bool readAllData)
        {
            // The header must be read first, because ReadImageData and CreateStore take the
            // dimensions and datatype from it.
            header = ReadHeader(basePath);
            nativeHeader = header;
            ReadImageData(basePath, readAllData);
        }

        public void ReadFile(string basePath)
        {
            OpenFile(basePath, true);
        }

        public void WriteFile(string basePath, ImageFileType t)
        {
            if (t != FileType)
            {
                // The new file object shares this Header and Image and writes them in the target
                // format.
                ImageFile im = ImageFile.Create(this.Header, this.Image, t);
                im.WriteFile(basePath);
            }
            else
            {
                WriteFile(basePath);
            }
        }

        public virtual void WriteFile(string basePath)
        {

            if (this.Header == null) { Log.Error("File write failed: image header is missing"); }
            if (this.Image == null) { Log.Error("File write failed: image is missing"); }

            // The native header takes its dimensions from the image rather than from the source
            // header, so the written header matches the planes that are actually written.
            this.nativeHeader = CopyHeader(this.Header);
            this.nativeHeader.Dimensions = this.image.Dimensions;
            // A format that stores another encoding than the image's gets the values converted,
            // not the bytes relabelled.
            Image img = this.image;
            if (nativeHeader.Datatype.Encoding != img.DataType.Encoding)
                img = new Image(img, img.Dimensions, nativeHeader.Datatype);
            // Data goes out before the header because WriteHeader needs the scaling returned by
            // the rescale in WriteByPlane.
            IImageScaling s = WriteByPlane(this.nativeHeader, img, basePath);
            WriteHeader(this.nativeHeader, s, basePath);
        }

        public void ReadTimesFromSif(string basePath)
        {
            SifFile sif = ReadSif(basePath);
            if (!ReferenceEquals(sif, null))
            {
                // Without a sidecar, the frame times stay unchanged.
                Header.FrameTimes = sif.Times;
            }
        }


        public static ImageFileType GetFileType(string basePath)
        {
            // The first match wins, so Ecat63 is tried before Ecat7 and NIfTI before Analyze 7.5.
            // These five checks run only when the path is an existing file, while DICOM and
            // Interfile are tried for any path.
            if (File.Exists(basePath))
            {
                if (Ecat.Ecat63File.CheckFormat(basePath))
                {
                    return ImageFileType.Ecat63;
                }
                else if (Ecat.Ecat7File.CheckFormat(basePath))
                {
                    return ImageFileType.Ecat7;
                }
                else if (Analyze.NiftiFile.CheckFormat(basePath))
                {
                    return ImageFileType.Nifti;
                }
                else if (Analyze.Analyze75File.CheckFormat(basePath))
                {
                    return ImageFileType.Analyze75;
                }
                else if (MicroPET.MicroPETFile.CheckFormat(basePath))
                {
                    return ImageFileType.MicroPET;
                }
            }
            if (Dicom.DicomFile.CheckFormat(basePath))
            {
                return ImageFileType.Dicom;
            }
            if (Interfile.InterfileFile.CheckFormat(basePath))
            {
                return ImageFileType.Interfile;
            }
            return ImageFileType.BitMap;
        }
        public static IList<string> GetExtension(ImageFileType t)
        {
            // Both ECAT versions share one extension list; any type not listed gets an empty
            // array.
            switch (t)
            {
                case ImageFileType.Analyze75: return AnalyzeFile.Extensions;
                case ImageFileType.Nifti: return NiftiFile.Extensions;
                case ImageFileType.MicroPET: return MicroPET.MicroPETFile.Extensions;
                case ImageFileType.Interfile: return Interfile.InterfileFile.Extensions;
                case ImageFileType.Ecat63: return Ecat.EcatFile.Extensions;
                case ImageFileType.Ecat7: return Ecat.EcatFile.Extensions;

                default: return new string[] { };
            }
        }

    }


}
