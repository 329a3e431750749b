// Small working replacement of the outside DICOM library that the project calls (namespaces mDcm.*),
// written from its callers, with only the members they use.
using System;
using System.IO;
using System.Threading;

namespace mDcm.Data
{
    public delegate void DicomScanFileFoundCallback(DicomFileScanner scanner, DcmDataset dataset, string fileName);

    public delegate void DicomScanCompleteCallback(DicomFileScanner scanner);

    /// <summary>Reads the DICOM files of a folder that match a pattern, on a thread of its own.</summary>
    public class DicomFileScanner
    {
        private readonly string pattern;
        private volatile bool stop;

        public DicomFileScanner(string pattern) { this.pattern = pattern; }

        /// <summary>Files are read up to this tag; (0002,FFFF) reads the file meta information only.</summary>
        public DicomTag StopTag { get; set; }

        /// <summary>Once per DICOM file, with its dataset (group 0002 left out, Pixel Data's value not loaded).</summary>
        public event DicomScanFileFoundCallback FileFound;

        /// <summary>Always fires once the scan ends, also when the folder is missing or Stop was called.</summary>
        public event DicomScanCompleteCallback Complete;

        /// <summary>Starts scanning the top level of dir ("" is the current folder) and returns at once.
        /// Files that are not DICOM, or are in a syntax that can't be read, are passed over; an error
        /// reading a file or in the FileFound handler is caught and the scan goes on.</summary>
        public void Start(string dir)
        {
            stop = false;
            Thread t = new Thread(() => Scan(string.IsNullOrEmpty(dir) ? "." : dir));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>The scan ends before the next file.</summary>
        public void Stop() { stop = true; }

        private void Scan(string dir)
        {
            try
            {
                foreach (string file in Directory.GetFiles(dir, pattern))
                {
                    if (stop) break;
                    try
                    {
                        DcmDataset ds = DicomFileFormat.Load(file, StopTag, true);
                        if (ds != null && FileFound != null) FileFound(this, ds, file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    if (Complete != null) Complete(this);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
