/*
 * Holds patient identity and body data. PersonName splits a name string into parts with the family
 * name first and rebuilds "Last, First Middle" from those parts. PersonInfo bundles such a name
 * with ids, sex, birthday, height and weight. Both explicit casts go through the parsing
 * constructor and FullName, so a string round trip normalises separators and spacing:
 * "Last^First^Mid" comes back as "Last, First Mid".
 */
using System;
using System.Collections.Generic;

namespace ValleVik.Image
{
    /// <summary>
    /// A person's name as its parts, the family name first.
    /// </summary>
    public class PersonName
    {
        /// <summary>
        /// Built through the params constructor with an empty array, so every name property gives
        /// an empty string.
        /// </summary>
        public static readonly PersonName Empty = new PersonName();

        private string[] names;

        /// <summary>
        /// "Last, First Second" (the form the headers write) or DICOM's "Last^First^Middle"; text
        /// with neither separator is the family name.
        /// </summary>
        public PersonName(string name)
        {
            // A comma takes precedence and splits only once, so "Last, First, Extra" gives "Last"
            // and "First, Extra"; without a comma, every caret splits. A null name throws
            // NullReferenceException.
            string[] parts = name.Contains(",") ? name.Split(new char[] { ',' }, 2) : name.Split('^');
            names = Array.ConvertAll(parts, p => p.Trim());
        }

        public PersonName(params string[] names)
        {
            // The array is stored as given, not copied.
            this.names = names;
        }

        public IEnumerable<string> Names
        {
            get { return names; }
        }

        public string LastName
        {
            get { return names.Length > 0 ? names[0] : String.Empty; }
        }

        public string FirstNames
        {
            get
            {
                List<string> l = new List<string>();
                // Empty parts are skipped: "Last^First^^Mid" gives "First Mid".
                for (int i = 1; i < names.Length; i++)
                {
                    if (names[i].Length > 0) l.Add(names[i]);
                }
                return String.Join(" ", l);
            }
        }

        /// <summary>
        /// "Last, First", or only the family name when there are no first names.
        /// </summary>
        public string FullName
        {
            get { return FirstNames.Length > 0 ? LastName + ", " + FirstNames : LastName; }
        }

        public override string ToString()
        {
            return FullName;
        }

        public static explicit operator PersonName(string s)
        {
            return new PersonName(s);
        }

        public static explicit operator string(PersonName n)
        {
            return n.FullName;
        }
    }

    /// <summary>
    /// Patient data; height in metres and weight in kilograms.
    /// </summary>
    public class PersonInfo
    {
        /// <summary>
        /// A new PersonInfo has empty strings, Sex.Unknown, ImageHeader.DefaultTime and zero height
        /// and weight, so no field is null until one is set so.
        /// </summary>
        private PersonName name = PersonName.Empty;
        private string id = String.Empty;
        private string secondaryId = String.Empty;
        private string description = String.Empty;
        private Sex sex = Sex.Unknown;
        private DateTime birthday = ImageHeader.DefaultTime;
        private double height;
        private double weight;

        public PersonInfo() { }

        public PersonInfo(string name, string id, string description)
            : this(new PersonName(name), id, description, Sex.Unknown, ImageHeader.DefaultTime, 0, 0, String.Empty) { }

        public PersonInfo(PersonName name, string id, string description, Sex sex, DateTime birthday, double height, double weight, string secondaryId)
        {
            this.name = name;
            this.id = id;
            this.description = description;
            this.sex = sex;
            this.birthday = birthday;
            this.height = height;
            this.weight = weight;
            this.secondaryId = secondaryId;
        }

        public PersonName Name { get { return name; } set { name = value; } }
        public string Id { get { return id; } set { id = value; } }
        public string SecondaryId { get { return secondaryId; } set { secondaryId = value; } }
        public string Description { get { return description; } set { description = value; } }
        public Sex Sex { get { return sex; } set { sex = value; } }
        public DateTime Birthday { get { return birthday; } set { birthday = value; } }
        public double Height { get { return height; } set { height = value; } }
        public double Weight { get { return weight; } set { weight = value; } }
    }
}
