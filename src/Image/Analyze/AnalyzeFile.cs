using System.Collections.Generic;
using System.IO;
using ValleVik.Data.Sif;
using ValleVik.Common;

namespace ValleVik.Image.Analyze
{
    /// <summary>
    /// Base class for Analyzeformat or NiftiFiles
    /// </summary>
    public abstract class AnalyzeFile : SingleFileFormat
    {
        /// <summary>
        ///Header file extension (Analyze format)
        /// </summary>
        public const string HeaderFileExtension = ".hdr";

        /// <summary>
        /// Data file extension (Analyze format)
        /// </summary>
        public const string DataFileExtension = ".img";

        /// <summary>
        /// The header of the file as an AnalyzeHeader object.
        /// </summary>
        private AnalyzeHeader AnalyzeHeader
        {
            get { return Header as AnalyzeHeader; }
        }

        /// <summary>
        /// Protected constructor for AnalyzeFile.
        /// The data is taken to start at the beginning of the file.
        /// This constructor must be called from within the constructor for each of the subclasses.
        /// </summary>
        /// <param name="n">File size of the image's header.</param>
        protected AnalyzeFile(int n) : base(0) { }
        /// <summary>
        /// Override scalingType to return Image scaling.
        /// </summary>
        protected override ScalingType ScalingType
        {
            get { return ScalingType.ImageScaling; }
        }

        /// <summary>
        /// Extensions of Analyze files, hidden by the Nifti-specific version.
        /// </summary>
        public static IList<string> Extensions
        {
            get { return new string[] { HeaderFileExtension, DataFileExtension }; }
        }

        /// <summary>
        /// Reads header for base file and SIF file if any.
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        protected override ImageHeader ReadHeader(string basePath)
        {
            // The unit is read from a sibling ".unt" file and the frame times from a SIF file.
            // Either one missing leaves the value from the Analyze header alone.
            ImageHeader header = ReadAnalyzeHeader(basePath);
            SifFile rsSif = ReadSif(basePath);
            header.Dataunit = ReadUnit(basePath);

            // Frame times from the SIF replace whatever the header itself holds.
            if (!object.ReferenceEquals(rsSif, null))
            {
                header.FrameTimes = rsSif.Times;
            }

            return header;
        }
        private DataUnit ReadUnit(string basePath)
        {
            DataUnit tmp = DataUnit.Unknown;
            // The unit file has the same base name as the image with the ".unt" extension; its
            // trimmed text is parsed, and if the file is absent the unit stays Unknown.
            string file = GetBaseName(basePath) + ".unt";
            if (File.Exists(file))
            {
                tmp = DataUnit.Parse(File.ReadAllText(file).Trim());
            }
            return tmp;
        }



        /// <summary>
        /// Do Analyze file format specific header reading.
        /// </summary>
        /// <param name="basePath">Basepath to the file.</param>
        /// <returns>Header read from files.</returns>
        protected abstract ImageHeader ReadAnalyzeHeader(string basePath);
    }
}
