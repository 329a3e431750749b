using System.Collections.Generic;
using System.IO;

namespace ValleVik.Image.Analyze
{
    /// <summary>
    /// Represents a NIfTI Formatted File
    /// </summary>
    public class NiftiFile : AnalyzeFile
    {
        /// <summary>
        /// Magic string denoting a NIfTI file.
        /// </summary>
        public const string CombinedMagic = "n+1";

        /// <summary>
        /// Magic string denoting a NIfTI file with separate header and data files.
        /// </summary>
        public const string SeparateMagic = "ni1";

        /// <summary>
        /// The Extension (Suffix) for a Combined NIfTI file.
        /// </summary>
        public const string CombinedFileExtension = ".nii";


        /// <summary>
        /// Constructor of Niftifiles: super constructor with 352 file size being nifti.
        /// </summary>
        public NiftiFile() : base(352) { }

        /// <summary>
        ///The header for an Nifti file as a NiftiHeader object.
        /// </summary>
        private NiftiHeader NiftiHeader
        {
            get { return NativeHeader as NiftiHeader; }
        }

        /// <summary>
        /// Get the position of plane data in the image for the given plane.
        /// </summary>
        /// <param name="i">Plane</param>
        /// <returns>Position in the image</returns>
        protected override int GetFilePositionForPlane(int i)
        {
            //All planes have the same size  (x * y * bytes per pixel)
            int perPlane = Header.Dimensions.PlaneSize
                * NiftiHeader.Datatype.Encoding.BytesPerValue;

            // VoxOffset is the byte offset of the voxel data in the file, as a float, truncated
            // here. Planes follow it contiguously.
            return (int)NiftiHeader.VoxOffset + i * perPlane;
        }



        /// <summary>
        /// Get the scaling factors for a given plane.
        /// </summary>
        /// <param name="i">Plane</param>
        /// <returns>Scaling factors for plane.</returns>
        protected override Scaling GetScalingForPlane(int i)
        {
            // A slope of 0 means no scaling at all: slope 1 and intercept 0.
            double s = NiftiHeader.SclSlope;
            return s == 0 ? new Scaling(1, 0) : new Scaling(s, NiftiHeader.SclInter);
        }

        /// <summary>
        /// Check if a the bytes at a given location have a NIfTI header structure.
        /// </summary>
        /// <param name="basePath">Location of header to check</param>
        /// <returns>Whether the header is a valid header</returns>
        public static bool CheckFormat(string basePath)
        {
            // Any failure while opening or reading counts as "not NIfTI" rather than being thrown.
            try
            {
                NiftiFile nf = new NiftiFile();
                nf.OpenFile(basePath, false);
                // A valid header has size 348 and one of the two magic strings, with NUL padding
                // trimmed before the comparison.
                return nf.NiftiHeader.SizeOfHeader == AnalyzeHeader.HeaderSize &&
                    (nf.NiftiHeader.Magic.Trim('\0') == CombinedMagic ||
                    nf.NiftiHeader.Magic.Trim('\0') == SeparateMagic);
            }
            catch
            {
                // If either the magic string could not be read or has an invalid
                // content something went wrong and it is no correct file version to load.
                return false;
            }
        }

        /// <summary>
        /// NIfTI reads scl_inter back, so written data may use an intercept.
        /// </summary>
        protected override bool UsesInterceptForScaling { get { return true; } }

        /// <summary>
        /// Return image file type.
        /// </summary>
        protected override ImageFile.ImageFileType FileType
        {
            get { return ImageFileType.Nifti; }
        }
        /// <summary>
        /// Get a copy of a given header.  this overrides template copyheader in ImageFile.
        /// </summary>
        /// <param name="h">Header to copy.</param>
        /// <returns>Copy of header.</returns>
        protected override ImageHeader CopyHeader(ImageHeader h) { return new NiftiHeader(h); }

        /// <summary>
        /// Method to read header of a nifti file.  This overrides analyzefile method.
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>A Nifti header</returns>
        protected override ImageHeader ReadAnalyzeHeader(string path)
        {
            // Read the header file.
            return new NiftiHeader(GetHeaderFile(path));
        }

        /// <summary>
        /// Method to write a Nifti header.  This overrides generic method in AnalyzeFile.
        /// </summary>
        /// <param name="h">Header to write</param>
        /// <param name="s">Scaling factor.</param>
        /// <param name="basePath">Path to write file to.</param>
        /// <returns>Header that was written.</returns>
        protected override ImageHeader WriteHeader(ImageHeader h, IImageScaling s, string basePath)
        {
            NiftiHeader nfh;
            // Check type of header and convert if needed.
            if (h is NiftiHeader)
            {
                nfh = h as NiftiHeader;
            }
            else
            {
                nfh = new NiftiHeader(h);
            }
            // Extract scaling factors for first plane.
            Scaling sc = s.ScalingForPlane(0);
            nfh.SclSlope = (float)(sc.Slope);
            nfh.SclInter = (float)sc.Intercept;
            // open fileStream for the header file and write to it.
            using (FileStream stream = new FileStream(GetHeaderFile(basePath).FullName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                nfh.Write(stream);
            }
            // The SIF is written so that frame times can be recovered by ReadHeader.
            WriteSif(basePath);
            return nfh;
        }
        protected override FileInfo GetDataFile(string basePath)
        {
            return GetFileName(basePath, DataFileExtension);
        }
        protected override FileInfo GetHeaderFile(string basePath)
        {
            return GetFileName(basePath, HeaderFileExtension);
        }
        private FileInfo GetFileName(string basePath, string altExtension)
        {
            string bn = GetBaseName(basePath);
            // A combined ".nii" file, if it exists, serves as both header and data file; otherwise
            // the given ".hdr" or ".img" name is used.
            if (File.Exists(bn + CombinedFileExtension))
            {
                return new FileInfo(bn + CombinedFileExtension);
            }
            else
            {
                return new FileInfo(bn + altExtension);
            }
        }

        /// <summary>
        /// Extensions for Nifti files.  This hides the analogous property in AnalyzeFile.
        /// </summary>
        public static new IList<string> Extensions
        {
            get { return new string[] { HeaderFileExtension, DataFileExtension, CombinedFileExtension }; }
        }
    }



}
