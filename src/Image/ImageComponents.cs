/*
 * Provides a base for headers stored as lines of named entries, plus file-path helpers. TextHeader
 * keeps its entries in read order, while subclasses supply CreateEntry, which parses one entry
 * from a reader or makes one by name, and EmptyEntry. Lookups match names loosely, setters add
 * missing entries at the end, and ToString writes every entry on its own line. FileUtils finds the
 * files belonging to a base path and strips known extensions from a path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ValleVik.Common;

namespace ValleVik.Image
{
    /// <summary>
    /// Entries are also exposed as tree children, while the header itself has an empty name and a
    /// null value that ignores assignment.
    /// </summary>
    public abstract class TextHeader : ITreeNode, IFormattable
    {
        private List<TextHeaderEntry> headerEntries;

        public TextHeader()
        {
            headerEntries = new List<TextHeaderEntry>();
        }
        public TextHeader(FileInfo f)
            : this()
        {
            ReadHeader(f);
        }
        public TextHeader(TextReader tr)
            : this()
        {
            ReadHeader(tr);
        }

        public bool IsEmpty { get { return headerEntries.Count == 0; } }
        /// <summary>
        /// Returns the first entry that GetEntry matches. If there is none, it makes one with
        /// CreateEntry and appends it, so later lookups by the same key find it.
        /// </summary>
        public TextHeaderEntry GetOrAdd(string s)
        {
            TextHeaderEntry he = GetEntry(s);
            if (object.ReferenceEquals(null, he))
            {
                he = CreateEntry(s);
                headerEntries.Add(he);
            }
            return he;
        }

        public TextHeaderEntry GetEntry(string s)
        {
            string key = s.ToLowerInvariant().Trim('!');
            // Matches by substring after lower-casing and trimming '!' from both ends of the key.
            // So 'Matrix Size' finds an entry named '!matrix size [1]', and when several names
            // contain the key, the first in list order wins.
            int i = headerEntries.FindIndex(e => e.Name.ToLowerInvariant().Contains(key));
            if (i < 0)
                return null;
            else
                return headerEntries[i];
        }

        public void ReadHeader(TextReader tr)
        {
            TextHeaderEntry he = CreateEntry(tr);
            // A leading start-of-header entry is skipped rather than stored.
            if (he.IsStartOfHeader)
                he = CreateEntry(tr);

            // Reads until CreateEntry returns an end-of-header entry. Empty entries are dropped,
            // and the closing entry itself is not stored.
            while (!he.IsEndOfHeader)
            {
                if (!he.IsEmpty)
                    this.headerEntries.Add(he);
                he = CreateEntry(tr);
            }

        }
        public void ReadHeader(FileInfo f)
        {
            // The reader is closed once the header is read, even if parsing throws.
            using (StreamReader sr = new StreamReader(f.FullName))
            {
                ReadHeader(sr);
            }
        }

        /// <summary>
        /// Each getter returns defVal only when no entry matches; otherwise the matching entry's
        /// own conversion decides the result.
        /// </summary>
        public int GetInt(string s, int defVal = 0)
        {
            TextHeaderEntry he = GetEntry(s);
            if (object.ReferenceEquals(he, null))
                return defVal;
            else
                return he.GetInt();
        }
        public float GetFloat(string s, float defVal)
        {
            TextHeaderEntry he = GetEntry(s);
            if (object.ReferenceEquals(he, null))
                return defVal;
            else
                return he.GetFloat();
        }
        public string GetString(string s, string defVal)
        {
            TextHeaderEntry he = GetEntry(s);
            if (object.ReferenceEquals(he, null))
                return defVal;
            else
                return he.GetString();
        }

        /// <summary>
        /// Routed through SetValues with a single value.
        /// </summary>
        public void SetValue(string s, IFormattable v)
        {
            SetValues(s, v);
        }
        public void SetValue(string s, string v)
        {
            TextHeaderEntry he = GetOrAdd(s);
            he.SetValue(v);
        }
        public void SetValue(string s, DateTime dt)
        {
            TextHeaderEntry he = GetOrAdd(s);
            he.SetValue(dt);
        }
        public void SetValues(string s, params IFormattable[] v)
        {
            TextHeaderEntry he = GetOrAdd(s);
            he.SetValues(v);
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.InvariantCulture);
        }

        #region ITreeNode Members

        public IList<ITreeNode> Childs { get { return this.headerEntries.Cast<TextHeaderEntry, ITreeNode>(); } }

        public virtual string Name { get { return string.Empty; } }

        public object Value { get { return null; } set { } }

        #endregion

        public abstract TextHeaderEntry EmptyEntry { get; }

        protected abstract TextHeaderEntry CreateEntry(TextReader tr);
        protected abstract TextHeaderEntry CreateEntry(string s);

        #region IFormattable Members

        /// <summary>
        /// The format and provider are not passed on. Each entry writes its own ToString, so the
        /// output keeps entry order and ends with a newline after the last entry.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            StringBuilder sb = new StringBuilder();

            foreach (TextHeaderEntry e in this.headerEntries)
            {
                sb.AppendLine(e.ToString());
            }

            return sb.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Contains some out of the ordinary file-handling utilities.
    /// </summary>
    internal static class FileUtils
    {
        /// <summary>
        /// Returns all files that match the given file path. In most cases, this will return a single file
        /// but in some cases (such as 3d Dicom) it may return as many as all files in that directory.
        /// </summary>
        /// <param name="basePath">A directory, or a path prefix of the files to find.</param>
        public static System.IO.FileInfo[] FindMatchingFiles(string basePath)
        {
            string searchpattern;
            string searchdir;
            // An existing directory selects every file directly inside it.
            if (System.IO.Directory.Exists(basePath))
            {
                searchpattern = "*";
                searchdir = basePath;
            }
            else
            {
                // A prefix match, below kept to names where "_" or "." follows the base name:
                // "scan1" finds "scan1_frame0.i.hdr" but not "scan10.img". A bare file name is
                // searched for in the current directory.
                searchpattern = System.IO.Path.GetFileName(basePath) + '*';
                searchdir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(basePath));
            }
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(searchdir);
            System.IO.FileInfo[] files = di.GetFiles(searchpattern, System.IO.SearchOption.TopDirectoryOnly);
            // n is the prefix length, and it is zero only for the directory pattern '*', which
            // returns everything unfiltered. Otherwise a file is kept when its name equals the
            // prefix or the character right after the prefix is '_' or '.'.
            int n = searchpattern.Length - 1;
            return n == 0 ? files : Array.FindAll(files, f => f.Name.Length == n || "_.".IndexOf(f.Name[n]) >= 0);
        }
        /// <summary>
        /// Strips all instances of the set of 'extensions' from the end of 'basePath'.
        /// </summary>
        public static string StripExtensions(string basePath, IList<string> extensions)
        {
            // Trims the input first. Each pass tries every extension in list order and strips any
            // that ends the path, ignoring case, and passes repeat until one strips nothing. So
            // with {'.hdr', '.i'}, both 'scan.i.hdr' and 'scan.hdr.hdr' become 'scan'.
            string basepath = basePath.Trim();
            bool doneStripping = false;
            int stripStart = basepath.Length - 1;
            while (!doneStripping)
            {
                doneStripping = true;
                // strip off all extensions in the list
                foreach (string ext in extensions)
                {
                    if (basepath.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
                    {
                        stripStart = basepath.LastIndexOf(ext, StringComparison.InvariantCultureIgnoreCase);
                        basepath = basepath.Substring(0, stripStart);
                        doneStripping = false;
                    }
                }
            }
            return basepath;
        }
    }
}
