using System;
using System.Text;
using ValleVik.Common;

namespace ValleVik
{
    /// <summary>
    /// A radioactive isotope: its name, half-life and positron branching fraction.
    /// </summary>
    public class Isotope
    {
        public static readonly Isotope Unknown = new Isotope("unknown", new TimeQuantity(0, TimeUnit.Second), 1.0);
        public static readonly Isotope O15 = new Isotope("O-15", new TimeQuantity(122.24, TimeUnit.Second), 0.999);

        /// <summary>
        /// Half-lives in seconds and positron branching fractions.
        /// </summary>
        private static readonly Isotope[] known = {
            O15,
            new Isotope("C-11", new TimeQuantity(1221.8, TimeUnit.Second), 0.998),
            new Isotope("N-13", new TimeQuantity(597.9, TimeUnit.Second), 0.998),
            new Isotope("F-18", new TimeQuantity(6586.2, TimeUnit.Second), 0.967),
            new Isotope("Ga-68", new TimeQuantity(4062.6, TimeUnit.Second), 0.889),
            new Isotope("Cu-64", new TimeQuantity(45720, TimeUnit.Second), 0.175),
            new Isotope("Rb-82", new TimeQuantity(76.4, TimeUnit.Second), 0.95),
        };

        private string name;
        private TimeQuantity halfLife;
        private double branchingFactor;

        public Isotope(string name, TimeQuantity halfLife, double branchingFactor)
        {
            this.name = name;
            this.halfLife = halfLife;
            this.branchingFactor = branchingFactor;
        }

        public string Name { get { return name; } }

        public TimeQuantity HalfLife { get { return halfLife; } }

        public double BranchingFactor { get { return branchingFactor; } }

        public double Halflife(TimeUnit u)
        {
            return halfLife.Convert(u);
        }

        /// <summary>
        /// Accepts "F-18", "F18", "18F", "18-F" or "[18F]" in any case. A name that is none of the
        /// known isotopes gives Unknown.
        /// </summary>
        public static Isotope Parse(string s)
        {
            string key = Key(s);
            foreach (Isotope i in known)
            {
                if (Key(i.Name) == key)
                    return i;
            }
            return Unknown;
        }

        /// <summary>
        /// Letters then digits, lower case: "18F" and "F-18" both give "f18".
        /// </summary>
        private static string Key(string s)
        {
            StringBuilder letters = new StringBuilder(), digits = new StringBuilder();
            foreach (char c in (s ?? String.Empty).ToLowerInvariant())
            {
                if (Char.IsLetter(c)) letters.Append(c);
                else if (Char.IsDigit(c)) digits.Append(c);
            }
            return letters.ToString() + digits.ToString();
        }
    }
}
