using System.Threading;
using mDcm.Data;

namespace ValleVik.Image.Dicom
{
    internal class DicomFileChecker
    {
        private int filesFound;

        /// <summary>
        /// Owned by this instance, so checks on other instances cannot wake it.
        /// </summary>
        private AutoResetEvent waitEvent = new AutoResetEvent(false);

        public bool IsDicomDir(string basePath)
        {
            string folder;
            string pattern;
            if (!System.IO.Directory.Exists(basePath))
            {
                folder = System.IO.Path.GetDirectoryName(basePath);
                pattern = System.IO.Path.GetFileName(basePath);
            }
            else
            {
                folder = basePath;
                pattern = string.Empty;
            }

            var scanner = new DicomFileScanner(pattern + '*');
            // The scan stops after group 0002, the file meta information, so only enough of each
            // file is read to recognise DICOM.
            scanner.StopTag = new DicomTag(0x0002, 0xFFFF);
            scanner.FileFound += new DicomScanFileFoundCallback(FileFound);
            scanner.Complete += new DicomScanCompleteCallback(ScanComplete);
            waitEvent.Reset();
            filesFound = 0;
            scanner.Start(folder);
            // Blocks until the scanner reports completion. The check is synchronous, and it hangs
            // if Complete never fires.
            waitEvent.WaitOne();
            return filesFound > 0;
        }

        private void ScanComplete(DicomFileScanner scanner)
        {
            waitEvent.Set();
        }

        private void FileFound(DicomFileScanner scanner, DcmDataset dataset, string fileName)
        {
            ++filesFound;
            // One match is enough, so the scan stops early. filesFound is reset at the start of
            // each call.
            scanner.Stop();
        }

    }
}
