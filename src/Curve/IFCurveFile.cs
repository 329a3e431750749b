/*
 * Recognises IF curve files by extension alone. ReadFile only checks that the name ends in .if,
 * compared without regard to case, and throws otherwise; CheckFormat turns that check into a yes
 * or no answer.
 */
using System;
using System.IO;

namespace ValleVik.Curve
{
    public class IFCurveFile :CurveFile
	{
        public override void ReadFile()
        {
            if (string.Compare(Path.GetExtension(filename), ".if", true) != 0) throw new TPCIFFileException("Fileformat not recognized.");
        }

        public static bool CheckFormat(string filename)
        {
            FileInfo file = new FileInfo(filename);
            if (string.Compare(file.Extension, ".if", true) == 0) // matches
            {
                // Any exception from the trial read means the file is not accepted.
                try
                {
                    IFCurveFile newcurve = new IFCurveFile();
                    newcurve.filename = filename;
                    newcurve.ReadFile();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false; // invalid extension
            }
        }
	}
}
