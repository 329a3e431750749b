using System;
using System.IO;

namespace ValleVik.Image.Interfile
{
    /// <summary>
    /// Describes a generic entry in an Interfile header.
    /// </summary>
    public class InterfileHeaderEntry : TextHeaderEntry
    {
        /// <summary>
        /// The string used to separate name and value.
        /// </summary>
        static readonly string[] FieldSeparator = new string[] { ":=" };
        /// <summary>
        /// An empty entry.
        /// </summary>
        public static readonly InterfileHeaderEntry EmptyEntry = new InterfileHeaderEntry();

        /// <summary>
        /// Creates an empty <see cref="InterfileHeaderEntry"/>.
        /// </summary>
        private InterfileHeaderEntry() // Hide empty constructor
        {

        }
        /// <summary>
        /// Creates one respective <see cref="InterfileHeaderEntry"/> by reading it in from a <see cref="TextReader"/>
        /// </summary>
        /// <param name="tr">The source to read from.</param>
        public InterfileHeaderEntry(TextReader tr)
            : base( tr ) { }
        /// <summary>
        /// Creates an entry with a certain name and value field.
        /// </summary>
        /// <param name="n">The name of the entry.</param>
        /// <param name="v">The value to be set.</param>
        public InterfileHeaderEntry(string n, params string[] v) :
            this(n, new string[0], v) { }
        /// <summary>
        /// Creates an entry with a certain name and value field.
        /// </summary>
        /// <param name="n">The name of the entry.</param>
        /// <param name="v">The value to be set.</param>
        public InterfileHeaderEntry(string n, string[] c, params string[] v) :
            base(n, c, v) { }
        /// <summary>
        /// Name and value are separated by ":=".
        /// </summary>
        public override string[] NameValueSeparators { get { return FieldSeparator; } }
        /// <summary>
        /// Lines starting with "#" or "comment" are treated as comments.
        /// </summary>
        public override string[] Comment { get { return new string[] { "#", "comment" }; } }
        public override bool IsStartOfHeader
        {
            get
            {
                // The header start marker is matched case-insensitively.
                return Name.Equals("!INTERFILE", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        public override bool IsEndOfHeader
        {
            get
            {
                // Ends either at the base end condition or at the closing marker, matched
                // case-insensitively.
                return base.IsEndOfHeader || Name.Equals("!END OF INTERFILE", StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
