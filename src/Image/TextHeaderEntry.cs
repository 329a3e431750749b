/*
 * Reads, holds and writes one named entry of a line-based text header. Read collects the blank and
 * comment lines before the entry, then CreateEntry splits the next line into a name and its
 * values, using separator properties that subclasses can override. Values are stored as strings
 * and converted on each call with the invariant culture. The setters format numbers the same way,
 * so that ToString writes back comments, name and values in a form Read can parse again. An entry
 * with no name counts as empty and, by default, marks the end of the header.
 */
#region Using directives

using System;
using System.Globalization;
using System.IO;
using System.Text;

using System.Collections.Generic;

using ValleVik.Common;

#endregion

namespace ValleVik.Image
{
    public abstract class TextHeaderEntry : IComparable<TextHeaderEntry>, ITreeNode
    {
        public virtual string[] ValueSeparators
        {
            get { return WhiteSpace; }
        }

        public virtual string[] NameValueSeparators
        {
            get { return WhiteSpace; }
        }

        public virtual string[] Comment
        {
            get { return new[] { CommentChar, }; }
        }

        public virtual bool IsStartOfHeader
        {
            get { return false; }
        }

        public virtual bool IsEndOfHeader
        {
            get { return IsEmpty; }
        }

        /// <summary>
        /// The name is null only after the protected constructor runs or after Read reaches end of
        /// input; Name then returns an empty string.
        /// </summary>
        public bool IsEmpty
        { get { return ReferenceEquals(name, null); } }

        protected static readonly string[] WhiteSpace = new[] { Space, Tab, };

        protected const string Space = " ";

        protected const string Tab = "\t";

        protected const string CommentChar = "#";

        private string name;

        private string[] values;

        private string[] comments;

        private static readonly IFormatProvider Format = CultureInfo.InvariantCulture;

        /// <summary>
        /// Here comments stays null, but ToString never reaches its comments loop because a null
        /// name makes the entry empty and it returns early.
        /// </summary>
        protected TextHeaderEntry()
        {
            name = null;
            values = new string[0];
            comments = null;
        }

        /// <summary>
        /// The arrays are stored as given, so GetStrings hands back this same values array.
        /// </summary>
        public TextHeaderEntry(string n, string[] c, params string[] v)
        {
            name = n;
            values = v;
            comments = c;
        }

        public TextHeaderEntry(string n) : this(n, new string[0], new string[0]) { }

        /// <summary>
        /// Read runs inside this constructor, so overridden separator and comment properties are
        /// called before any derived constructor body has run.
        /// </summary>
        public TextHeaderEntry(TextReader tr)
        { Read(tr); }

        public string Name
        {
            get
            {
                if (IsEmpty)
                {
                    return string.Empty;
                }

                return name;
            }
        }

        /// <summary>
        /// Always a new empty array, so an entry is a leaf with no children.
        /// </summary>
        public IList<ITreeNode> Childs
        { get { return new ITreeNode[0]; } }

        public object Value
        {
            get { return GetString(); }
            // The setter stores the object's text as a single value; the getter joins all values
            // with the first value separator.
            set { SetValue(value.ToString()); }
        }

        private bool IsComment(string s)
        {
            foreach (string c in Comment)
            {
                // Each line is trimmed before this test, so a comment marker after leading spaces
                // is still found.
                if (s.StartsWith(c, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private void CreateEntry(string line)
        {
            if (line != null)
            {
                // With the whitespace default, "size 10 20" gives the name "size" and the
                // remainder "10 20", which the next split turns into the values "10" and "20".
                string[] parts = line.Split(NameValueSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
                string valuesPart = string.Empty;

                this.name = parts[0];
                if (parts.Length > 1)
                { valuesPart = parts[1]; }

                // A subclass with no value separators keeps the whole remainder as one value.
                if (ValueSeparators.Length > 0)
                {
                    values = valuesPart.Split(ValueSeparators, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                    values = new[] { valuesPart, };
            }
            else
            { name = null; values = new string[0]; }
        }

        private void Read(TextReader tr)
        {   
            // Blank lines are kept in the comments as empty strings. If input ends before a real
            // line, the entry is empty but keeps the collected comments.
            string b = tr.ReadLine();
           
            if (b != null)
            { b = b.Trim(); }

            List<string> comm = new List<string>();
            while ((b != null) && ((b.Length == 0) || IsComment(b)))
            {
                comm.Add(b);
                b = tr.ReadLine();
                if (b != null)
                { b = b.Trim(); }
            }

            comments = comm.ToArray();

            CreateEntry(b);
        }

        // Implements the CompareTo method of the IComparable interface.
        public int CompareTo(TextHeaderEntry other)
        {
            // Start markers sort before everything and end markers after, so a sorted list keeps
            // them at the ends, whichever side of the comparison they are on.
            if (ReferenceEquals(other, null) || IsStartOfHeader || other.IsEndOfHeader)
            { return -1; }
            else if (IsEndOfHeader || other.IsStartOfHeader)
            { return 1; }
            else
                return name.CompareTo(other.name);
        }

        public int GetInt(int index)
        {
            // A missing index gives 0, but a value that is not an integer makes int.Parse throw.
            if (IsEmpty ||(index >= values.Length))
            {
                return 0;
            }
            
            return int.Parse(values[index], Format);
        }

        public float GetFloat(int index)
        {
            if (IsEmpty ||(index >= values.Length))
            {
                return 0f;
            }

            // With the invariant culture, "1.5" parses as one and a half whatever the machine's
            // locale.
            return float.Parse(values[index], Format);
        }

        public int GetInt()
        { return GetInt(0); }

        public float GetFloat()
        { return GetFloat(0); }

        public string GetString(int index)
        {
            if (IsEmpty ||(index >= values.Length))
            {
                return string.Empty;
            }

            return values[index];
        }

        public string GetString()
        {
            // An entry with nothing read has no values, so this gives an empty string. The joined
            // text keeps its case.
            if (values.Length > 0)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(values[0]);
                // For example, the values "10" and "20" are rejoined as "10 20".
                for (int i = 1; i < values.Length; i++)
                { sb.Append(ValueSeparators[0] + values[i]); }

                return sb.ToString();
            }
            else
                return string.Empty;
        }

        public string[] GetStrings()
        { return values; }

        public float[] GetFloats()
        {
            // Every element goes through GetFloat, so one unparsable value makes the whole call
            // throw.
            float[] vs = new float[values.Length];

            for (int i = 0; i < vs.Length; i++)
            {
                vs[i] = GetFloat(i);
            }

            return vs;
        }

        public int[] GetInts()
        {
            int[] vs = new int[values.Length];

            for (int i = 0; i < vs.Length; i++)
            {
                vs[i] = GetInt(i);
            }

            return vs;
        }

        public void SetValue(double d)
        { SetValues(d); }

        public void SetValue(int i)
        { SetValues(i); }

        public virtual void SetValue(DateTime dt)
        { SetValues(dt); }

        /// <summary>
        /// The string is kept as one value even if it contains separators, so reading it back can
        /// give several values.
        /// </summary>
        public void SetValue(string v)
        { values = new[] { v }; }

        public void SetValue(IFormattable v)
        { SetValues(v); }

        public void SetValues(params IFormattable[] v)
        {
            values = new string[v.Length];

            for (int i = 0; i < values.Length; i++)
            {
                // A null format means the default format under the invariant culture, so 1.5 is
                // written "1.5", not "1,5".
                values[i] = v[i].ToString(null, Format);
            }
        }

        // Overrides the ToString method of the Object class.
        public override string ToString()
        {
            // An empty entry writes nothing, not even the comments collected before end of input.
            if (IsEmpty)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string c in comments)
            { sb.AppendLine(c); }

            sb.Append(name);
            sb.Append(NameValueSeparators[0]);
            sb.Append(GetString());

            return sb.ToString();
        }
    }
}
