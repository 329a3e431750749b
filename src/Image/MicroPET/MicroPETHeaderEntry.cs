using System;
using System.Globalization;
using System.IO;

namespace ValleVik.Image.MicroPET
{
    /// <summary>
    /// MicroPET header entry class.
    /// </summary>
    public class MicroPETHeaderEntry : TextHeaderEntry
    {
        /// <summary>
        ///'Static constructor' for an empty MicroPET entry.
        /// </summary>
        public static readonly MicroPETHeaderEntry EmptyEntry = new MicroPETHeaderEntry();

        /// <summary>
        /// Converts the DateTime-object into a MicroPET time string representation.
        /// </summary>
        /// <param name="dt">DateTime-object converted into string.</param>
        /// <returns>String representation of given DateTime-object.</returns>
        static string DateTimeToMicroPET(DateTime dt)
        {
            // Example output: "Mon Jan 5 14:03:07.250 2015". The invariant culture keeps English
            // day and month names on every system.
            return dt.ToString("ddd MMM d HH:mm:ss.fff yyyy", CultureInfo.InvariantCulture);
        }

        #region Constructors

        /// <summary>
        /// This is private so that the only instance without a name and values is the shared
        /// EmptyEntry.
        /// </summary>
        private MicroPETHeaderEntry()
        { }
        /// <summary>
        /// Initializes a new instance of the ValleVik.Image.MicroPET.MicroPETHeaderEntry class.
        /// This constructor is provided to enable MicroPET header entry constructing with no comment.
        /// </summary>
        /// <param name="n">Name of the entry.</param>
        /// <param name="v">An array of values for the entry.</param>
        /// <remarks>
        /// Name and values passed to this constructor are 'cleaned' before the entry is constructed.
        /// You may pass arguments with whitespaces, instead of MicroPET file format arguments,
        /// which would be exactly underscored words.
        /// For example, "this name stands for this parameter" is cleaned to be "this_name_stands_for_this_parameter"
        /// if you pass it directly to the constructor.
        /// You may pass an array of values with numeric values just as it is, 
        /// rounded or scientifically notated numbers are convert persistently using the InvariantCulture to
        /// non-scientific presentation without whitespaces.
        /// </remarks>
        public MicroPETHeaderEntry(string n, params string[] v)
            : this(n, new string[] { }, v)
        { }
        /// <summary>
        /// Initializes a new instance of the ValleVik.Image.MicroPET.MicroPETHeaderEntry class.
        /// This constructor is provided to enable MicroPET header entry constructing with comment.
        /// </summary>
        /// <param name="n">Name of the entry.</param>
        /// <param name="c"> An array of comments for the entry.</param>
        /// <param name="v">An array of values for the entry.</param>
        /// <remarks>
        /// Comment, name and values passed to this constructor are 'cleaned' before the entry is constructed.
        /// You may pass arguments with whitespaces, instead of MicroPET file format arguments,
        /// which would be exactly underscored words.
        /// For example, "this name stands for this parameter" is cleaned to be "this_name_stands_for_this_parameter"
        /// if you pass it directly to the constructor.
        /// You may pass an array of values with numeric values just as it is, 
        /// rounded or scientifically notated numbers are convert persistently using the InvariantCulture to
        /// non-scientific presentation without whitespaces.
        /// </remarks>
        public MicroPETHeaderEntry(string n, string[] c, params string[] v)
            : base(n, c, v)
        { }
        /// <summary>
        /// Initializes a new instance of the ValleVik.Image.MicroPET.MicroPETHeaderEntry class
        /// from the contents of given text reader.
        /// </summary>
        /// <param name="tr">TextReader whose text contents to use for the entry construction.</param>
        /// <remarks>
        /// The tr parameter must point to the beginning of the entry prior to the construction,
        /// otherwise the constructor fails.
        /// </remarks>
        public MicroPETHeaderEntry(TextReader tr)
            : base(tr)
        { }
        #endregion

        /// <summary>
        /// Sets the value of this entry with a DateTime-object converting it prior to a string.
        /// </summary>
        public override void SetValue(DateTime dt)
        {
            this.SetValue(DateTimeToMicroPET(dt));
        }

        /// <summary>
        /// Gets a value indicating whether this entry is a 'end of header' entry defining the end of the header.
        /// </summary>
        public override bool IsEndOfHeader
        {
            get
            {
                // The format's own end-of-header name is accepted in any letter case, in addition
                // to whatever the base class already recognises.
                return base.IsEndOfHeader || Name.Equals("end_of_header", StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
