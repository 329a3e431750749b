/*
 * Reads curve files by testing a file name against each format's CheckFormat in a fixed order,
 * then building the matching subclass and calling its ReadFile. Subclasses share the Comments
 * array and ReadWordsFromLine. That method walks a StringReader past blank and '#' lines, collects
 * those comment lines into Comments, and returns the next data line split into words. The base
 * ReadFile and WriteFile only log a NotImplementedException, so each concrete format has to
 * override them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static ValleVik.Common.Logger;

namespace ValleVik.Curve
{
    public abstract class CurveFile :JALTETORFile
    {
        public CurveFileType FileType;
        protected TACTable curves;

        public virtual TACTable Curves
        {
            get
            {
                return curves;
            }
            set
            {
                curves = value;
            }
        }

        /// <summary>
        /// Starts empty and only grows, because ReadWordsFromLine appends comment lines in the
        /// order it meets them.
        /// </summary>
        public string[] Comments = new string[0];

        public override void ReadFile()
        {
            Log.Error(this, new NotImplementedException());
        }

        public override void WriteFile()
        {
            Log.Error(this, new NotImplementedException());
        }

        /// <summary>
        /// Format types with no case here, such as IF or UnknownFileType, fall out of the switch,
        /// are logged as unsupported and give null.
        /// </summary>
        public static CurveFile ReadFile(String filename)
        {
            
            CurveFileType type =ResolveFileFormat(filename);
            switch (type)
            {
                case CurveFileType.CPT:
                    CPTCurveFile cpt = new CPTCurveFile(filename);
                    cpt.ReadFile();
                    return cpt;
                case CurveFileType.IDWC:
                    IDWCCurveFile idwc = new IDWCCurveFile(filename);
                    idwc.ReadFile();
                    return idwc;
                case CurveFileType.Plasma_DFT:
                    DFTPlasmaCurveFile pdft = new DFTPlasmaCurveFile(filename);
                    pdft.ReadFile();
                    return pdft;
                case CurveFileType.Regional_DFT:
                    DFTRegionalCurveFile rdft = new DFTRegionalCurveFile(filename);
                    rdft.ReadFile();
                    return rdft;
                case CurveFileType.Unknown_DFT:
                    DFTCurveFile dft = new DFTCurveFile(filename);
                    dft.ReadFile();
                    return dft;
            }
            Log.Error(null,"Cannot read curve data, file type "+type+" is not supported.");
            return null;
        }

        /// <summary>
        /// Order matters here. The plasma and regional DFT checks run before the general DFT check,
        /// which accepts any DFT, so a file that several checks would accept gets the type of the
        /// first one that passes.
        /// </summary>
        public static CurveFileType ResolveFileFormat(String filename)
        {
            if (DFTPlasmaCurveFile.CheckFormat(filename))
                return CurveFileType.Plasma_DFT;
            if (DFTRegionalCurveFile.CheckFormat(filename))
                return CurveFileType.Regional_DFT;
            if (IFCurveFile.CheckFormat(filename))
                return CurveFileType.IF;
            if (IDWCCurveFile.CheckFormat(filename))
                return CurveFileType.IDWC;
            if(CPTCurveFile.CheckFormat(filename))
                return CurveFileType.CPT;
            if (DFTCurveFile.CheckFormat(filename)) // general as catch all DFT.
                return CurveFileType.Unknown_DFT;

            return CurveFileType.UnknownFileType;
        }

        /// <summary>
        /// Returns null once the reader is used up. Otherwise it returns the words of the next data
        /// line, split on spaces and tabs with empty entries dropped, so a line of 1.0, two tabs
        /// and 2.5 gives the two words 1.0 and 2.5.
        /// </summary>
        protected string[] ReadWordsFromLine(ref StringReader reader)
        {
            string line = string.Empty; bool read = true;
            char[] splitchars = new char[] { ' ', '\t' };
            List<String> newcomments = new List<string>();
            
            do
            {
                line = reader.ReadLine();
                if (line == null) break;
                line = line.Trim();
                // Trimmed lines of zero or one character count as blank and are skipped, just as
                // comment lines are.
                if (line.Length <= 1) { read = false; continue; }
                if (line[0] == '#') { newcomments.Add(line);read = false; continue; }

                read = true;
            } while (!read);
            int oldsize = Comments.Length;
            // Comment lines skipped on the way are added to the end of Comments, also those after
            // the last data line, where the writers put them.
            Array.Resize<String>(ref Comments, oldsize + newcomments.Count);
            Array.Copy(newcomments.ToArray(), 0, Comments, oldsize, newcomments.Count);
            if (line == null) return null;
            return line.Split(splitchars, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
