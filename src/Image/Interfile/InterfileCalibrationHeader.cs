/*
 * Reads a calibration header as a text header of Interfile entries and exposes its overall
 * calibration factor and its per-plane factors, each falling back to 1 when its key is missing.
 */
using System.IO;

namespace ValleVik.Image.Interfile
{
    class InterfileCalibrationHeader : TextHeader
    {
        #region Constructors

        public InterfileCalibrationHeader(FileInfo file)
            : base(file)
        { }
        #endregion

        public Common.DataQuantity CalibrationFactor
        {
            get
            {
                float factor = this.GetFloat("calibration factor", 1);
                // A stored factor of 2000 becomes 2 kBq/mL, while a missing key gives 1 and so
                // 0.001 kBq/mL.
                return new Common.DataQuantity(factor * 0.001, Common.DataUnit.KiloBecquerelsPerMillilitre);
            }
        }
        public double GetPlaneCalibration(int p)
        {
            // The key is built from the plane number, so p = 3 reads "efficient factor for plane
            // 3".
            return GetFloat("efficient factor for plane " + p, 1);
        }

        public override TextHeaderEntry EmptyEntry
        {
            get
            {
                return InterfileHeaderEntry.EmptyEntry;
            }
        }

        protected override TextHeaderEntry CreateEntry(TextReader tr)
        {
            return new InterfileHeaderEntry(tr);
        }
        protected override TextHeaderEntry CreateEntry(string s)
        {
            return new InterfileHeaderEntry(s, new string[] { });
        }
    }
}
