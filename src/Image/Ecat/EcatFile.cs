using System.Collections.Generic;
using System.IO;

namespace ValleVik.Image.Ecat
{
    /// <summary>
    /// Base of the ECAT formats: header, directory and all matrices sit in the one file at the base
    /// path.
    /// </summary>
    public abstract class EcatFile : ImageFile
    {
        public static IList<string> Extensions
        {
            get { return new string[] { ".v", ".i", ".img", ".scn", ".s", ".a", ".atn", ".n", ".nrm" }; }
        }

        protected override FileInfo GetDataFileForPlane(int i, string basePath)
        {
            return new FileInfo(basePath);
        }
    }
}
