/*
 * Defines measurement units for data values and for time. Each unit is a shared static instance,
 * made by name, by rescaling another unit, or by combining units. DataUnit.Parse tries an
 * exact-case match against a table of accepted spellings, then a lowercase match, and if neither
 * hits it makes a new unit named by the trimmed input. TimeUnit.Parse lowercases first and returns
 * TimeUnit.Unknown when nothing matches. Some composite DataUnits use TimeUnit.Minute, so the two
 * classes' static fields depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ValleVik.Common {
    /// <summary>
    /// Data units. The predefined instances are shared, and ParseString returns several of them
    /// directly rather than copies.
    /// </summary>
    public class DataUnit : Unit {
        //
        // Predefined units
        public static readonly DataUnit Unknown = new DataUnit("unknown");
        /// <summary>
        /// Static readonly fields initialise in the order they appear, so None must stay above
        /// Count. If it moved below, Count would be built from a null unit.
        /// </summary>
        public static readonly DataUnit None = new DataUnit("none");
        public static readonly DataUnit Pixel = new DataUnit("px");
        public static readonly DataUnit Metre = new DataUnit("m");
        /// <summary>
        /// Count is built on None with factor 1 and its own name "counts".
        /// </summary>
        public static readonly DataUnit Count = new DataUnit(None, 1, "counts");
        public static readonly DataUnit Becquerel = new DataUnit("Bq");
        public static readonly DataUnit Litre = new DataUnit("l");
        public static readonly DataUnit Gram = new DataUnit("g");
        public static readonly DataUnit Mole = new DataUnit("mol");
        public static readonly DataUnit OnePerSecond = new DataUnit("/s");
        //
        // Re-scaled units
        public static readonly DataUnit KiloBecquerel = new DataUnit(Becquerel, SIFactor.Kilo);
        public static readonly DataUnit MegaBecquerel = new DataUnit(Becquerel, SIFactor.Mega);
        /// <summary>
        /// The factor 3.7E10 and the name "Ci" are passed to the base constructor against
        /// Becquerel. MilliCurie then rescales Curie, not Becquerel.
        /// </summary>
        public static readonly DataUnit Curie = new DataUnit(Becquerel, 3.7E10, "Ci");
        public static readonly DataUnit MilliCurie = new DataUnit(Curie, SIFactor.Milli);
        /// <summary>
        /// One count per minute is 1/60 of one count per second, so the factor is 1.0 / 60.0.
        /// </summary>
        public static readonly DataUnit OnePerMinute = new DataUnit(OnePerSecond, 1.0 / 60.0, "/min");
        public static readonly DataUnit Millilitre = new DataUnit(Litre, SIFactor.Milli);
        public static readonly DataUnit Micrometre = new DataUnit(Metre, SIFactor.Micro);
        public static readonly DataUnit Millimetre = new DataUnit(Metre, SIFactor.Milli);
        public static readonly DataUnit Centimetre = new DataUnit(Metre, SIFactor.Centi);
        /// <summary>
        /// The 25.4 is given against Millimetre rather than Metre, so Millimetre must be declared
        /// above this line.
        /// </summary>
        public static readonly DataUnit Inch = new DataUnit(Millimetre, 25.4, "in");
        public static readonly DataUnit Kilogram = new DataUnit(Gram, SIFactor.Kilo);
        public static readonly DataUnit Pound = new DataUnit(Gram, 453.59237, "lb");
        public static readonly DataUnit Ounce = new DataUnit(Gram, 28.3495231, "oz");
        //
        // Composite units
        public static readonly DataUnit MolesPerLitre = Mole / Litre;
        public static readonly DataUnit MilliCuriePerMillilitre = MilliCurie / Millilitre;
        public static readonly DataUnit BecquerelsPerMillilitre = Becquerel / Millilitre;
        public static readonly DataUnit KiloBecquerelsPerMillilitre = new DataUnit(BecquerelsPerMillilitre, SIFactor.Kilo);
        public static readonly DataUnit MegaBecquerelsPerMillilitre = new DataUnit(BecquerelsPerMillilitre, SIFactor.Mega);
        public static readonly DataUnit LitresPerMillilitre = Litre / Millilitre;
        public static readonly DataUnit LitresPerGrams = Litre / Gram;
        public static readonly DataUnit MillilitresPerGrams = new DataUnit(LitresPerGrams, SIFactor.Milli);
        public static readonly DataUnit MillilitresPerMillilitre = new DataUnit(LitresPerMillilitre, SIFactor.Milli);
        /// <summary>
        /// Using TimeUnit.Minute here runs TimeUnit's static initialisation, if it has not run yet,
        /// before this field is set.
        /// </summary>
        public static readonly DataUnit LitresPerMillilitreMinutes = LitresPerMillilitre / TimeUnit.Minute;
        public static readonly DataUnit MillilitresPerMillilitreMinutes = new DataUnit(LitresPerMillilitreMinutes, SIFactor.Milli);
        public static readonly DataUnit MillilitreMinutesPerMillilitres = MillilitresPerMillilitre * TimeUnit.Minute;
        /// <summary>
        /// One millilitre per decilitre is 1E-3 l per 100 ml, which is 1E-5 litres per millilitre,
        /// so the factor is 1.0E-5.
        /// </summary>
        public static readonly DataUnit MillilitresPerDesilitreMinutes = new DataUnit(LitresPerMillilitreMinutes, 1.0E-5, "ml/(dl*min)");
        public static readonly DataUnit LitresPerGramMinutes = LitresPerGrams / TimeUnit.Minute;
        public static readonly DataUnit MillilitresPerGramMinutes = new DataUnit(LitresPerGramMinutes, SIFactor.Milli);
        public static readonly DataUnit CountsPerMillilitre = Count / Millilitre;
        public static readonly DataUnit GramsPerMillilitre = Gram / Millilitre;
        public static readonly DataUnit MilliMoles = new DataUnit(Mole, SIFactor.Milli);
        /// <summary>
        /// Made from a name string alone, with no factor link to Mole or Gram.
        /// </summary>
        public static readonly DataUnit MicroMolesPer100Grams = new DataUnit("umol/100g");
        public static readonly DataUnit MicroMolesPerMinutePer100Grams = MicroMolesPer100Grams / TimeUnit.Minute;

        /// <summary>
        /// Each constructor only forwards its arguments to the matching Unit base constructor.
        /// </summary>
        public DataUnit(DataUnit u, SIFactor f) : base(u, f) { }
        public DataUnit(DataUnit u, SIFactor f, string s) : base(u, f, s) { }
        public DataUnit(DataUnit u, double f, string s) : base(u, f, s) { }
        public DataUnit(string s) : base(s) { }

        /// <summary>
        /// Returns a new list with one rescaled unit for each value that Enum.GetValues yields for
        /// SIFactor. Each entry is built on this unit's BaseUnit, not on this unit itself.
        /// </summary>
        public IList<DataUnit> GetConvertibleSIUnits() {
            //
            // Generate a list of conversions
            List<DataUnit> units = new List<DataUnit>();
            // "as" gives null when BaseUnit is not a DataUnit, and that null is then passed into
            // every constructor call below.
            DataUnit baseunit = BaseUnit as DataUnit;
            foreach (SIFactor f in Enum.GetValues(typeof(SIFactor))) { units.Add(new DataUnit(baseunit, f)); }
            return units;
        }

        /// <summary>
        /// Never returns null for a non-null string. A null argument throws at Trim. Unmatched text
        /// becomes a new DataUnit, not Unknown.
        /// </summary>
        public static DataUnit Parse(string n) {
            // Strip leading and following whitespaces
            string name = n.Trim();

            DataUnit u = ParseString(name);
            // The case-sensitive pass runs first so that "mBq" can mean milli. On the second,
            // lowercase pass, "MBq" becomes "mbq" and resolves to MegaBecquerel.
            if (object.ReferenceEquals(u, null)) { u = ParseString(name.ToLowerInvariant()); }
            // The fallback keeps the trimmed input with its original case as the unit name.
            if (object.ReferenceEquals(u, null)) { u = new DataUnit(name); }
            return u;
        }

        /// <summary>
        /// Compares exact strings in order and returns null when none match. Entries written in
        /// lowercase, such as "bq", only match mixed-case input after Parse lowercases it.
        /// </summary>
        private static DataUnit ParseString(string name) {
            //
            // Match name to understood ISO or custom strings. Several alternatives
            // are accepted for the same unit to allow for different user input.

            //
            // Known units :
            if (name.Equals("mlming")
                || name.Equals("ml/min/g")
                || name.Equals("ml/g/min")
                || name.Equals("ml/(min*g)")
                || name.Equals("ml/(g*min)")) {
                // Builds a new instance on each call instead of returning
                // MillilitresPerGramMinutes.
                return new DataUnit(DataUnit.LitresPerGramMinutes, SIFactor.Milli);

            } else if (name.Equals("ml/(ml*min)") || name.Equals("ml/(min*ml)") || name.Equals("mlminml")) {
                return new DataUnit(DataUnit.LitresPerMillilitreMinutes, SIFactor.Milli);

            } else if (name.Equals("ml/(dl*min)")) {
                return DataUnit.MillilitresPerDesilitreMinutes;

            } else if (name.Equals("g/ml") || name.Equals("gml") || name.Equals("g/cc") || name.Equals("gcc")) {
                return DataUnit.GramsPerMillilitre;

            } else if (name.Equals("bq")) {
                return DataUnit.Becquerel;
            } else if (name.Equals("mBq")) {
                return new DataUnit(DataUnit.Becquerel, SIFactor.Milli);
            } else if (name.Equals("mbq")) {
                return DataUnit.MegaBecquerel;
            } else if (name.Equals("kbq")) {
                return new DataUnit(DataUnit.Becquerel, SIFactor.Kilo);

            } else if (name.Equals("bq/ml") || name.Equals("bqml") || name.Equals("bq/cc") || name.Equals("bqcc")) {
                return DataUnit.BecquerelsPerMillilitre;
            } else if (name.Equals("mbq/ml") || name.Equals("mbqml") || name.Equals("mbq/cc") || name.Equals("mbqcc")) {
                return new DataUnit(DataUnit.BecquerelsPerMillilitre, SIFactor.Mega);
            } else if (name.Equals("kbq/ml") || name.Equals("kbqml") || name.Equals("kbq/cc") || name.Equals("kbqcc")) {
                return new DataUnit(DataUnit.BecquerelsPerMillilitre, SIFactor.Kilo);

            } else if (name.Equals("um/ml") || name.Equals("mmol/l") || name.Equals("umolml")) {
                return new DataUnit(DataUnit.MolesPerLitre, SIFactor.Milli);

            } else if (name.Equals("1/sec") || name.Equals("1/s") || name.Equals("/s") || name.Equals("cps")) {
                return DataUnit.OnePerSecond;
            } else if (name.Equals("1/min") || name.Equals("/min")) {
                return DataUnit.OnePerMinute;

            } else if (name.Equals("ml/ml") || name.Equals("mlml")) {
                return new DataUnit(DataUnit.LitresPerMillilitre, SIFactor.Milli);
            } else if (name.Equals("ml/dl")) {
                return new DataUnit(DataUnit.LitresPerMillilitre, 1E-5, "ml/dl");

            } else if (name.Equals("counts") || name.Equals("cnts")) {
                return DataUnit.Count;

            } else if (name.Equals("unknown") || name.Equals("undefined")) {
                return DataUnit.Unknown;

            } else if (name.Equals(String.Empty) || name.Equals("none")) {
                return DataUnit.None;

            } else if (name.Equals("m") || name.Equals("metre") || name.Equals("meter")) {
                return DataUnit.Metre;
            } else if (name.Equals("mm") || name.Equals("millimetre") || name.Equals("millimeter")) {
                return DataUnit.Millimetre;
            } else if (name.Equals("inch")) {
                return DataUnit.Inch;

            } else if (name.Equals("kg") || name.Equals("kilogram")) {
                return DataUnit.Kilogram;
            } else if (name.Equals("g") || name.Equals("gram")) {
                return DataUnit.Gram;
            } else if (name.Equals("oz") || name.Equals("ounce")) {
                return DataUnit.Ounce;
            } else if (name.Equals("lb") || name.Equals("pound")) {
                return DataUnit.Pound;
            }
            // Null tells Parse to retry with lowercase input or to fall back to a new unit.
            return null;
        }
    }

    /// <summary>
    /// Time units, all defined relative to Second by SI factor or by a count of seconds.
    /// </summary>
    public class TimeUnit : Unit {
        //
        // Predefined units
        public static readonly TimeUnit Unknown = new TimeUnit("unknown");
        public static readonly TimeUnit Second = new TimeUnit("s");

        //
        // Re-scaled units
        public static readonly TimeUnit Picosecond = new TimeUnit(Second, SIFactor.Pico);
        public static readonly TimeUnit Nanosecond = new TimeUnit(Second, SIFactor.Nano);
        public static readonly TimeUnit Microsecond = new TimeUnit(Second, SIFactor.Micro);
        public static readonly TimeUnit Millisecond = new TimeUnit(Second, SIFactor.Milli);
        public static readonly TimeUnit Centisecond = new TimeUnit(Second, SIFactor.Centi);
        public static readonly TimeUnit Decisecond = new TimeUnit(Second, SIFactor.Deci);
        public static readonly TimeUnit Minute = new TimeUnit(Second, 60, "min");
        public static readonly TimeUnit Hour = new TimeUnit(Second, 3600, "h");
        public static readonly TimeUnit Day = new TimeUnit(Second, 24 * 3600, "d");

        /// <summary>
        /// The constructors are protected, so new time units can only be made inside this class or
        /// its subclasses.
        /// </summary>
        protected TimeUnit(string s) : base(s) { }
        protected TimeUnit(TimeUnit u, SIFactor f) : base(u, f) { }
        protected TimeUnit(TimeUnit u, SIFactor f, string s) : base(u, f, s) { }
        protected TimeUnit(TimeUnit u, double f, string s) : base(u, f, s) { }

        /// <summary>
        /// Returns a new array on each call, ordered from smallest to largest, without Unknown.
        /// Being an array, the IList has a fixed size and Add throws NotSupportedException.
        /// </summary>
        public static IList<TimeUnit> GetAllTimeUnits() {
            return new TimeUnit[] {
                TimeUnit.Picosecond,
                TimeUnit.Nanosecond,
                TimeUnit.Microsecond,
                TimeUnit.Millisecond,
                TimeUnit.Centisecond,
                TimeUnit.Decisecond,
                TimeUnit.Second,
                TimeUnit.Minute,
                TimeUnit.Hour,
                TimeUnit.Day
            };
        }

        /// <summary>
        /// The input is lowercased before matching, so "MS" and "Min" resolve to Millisecond and
        /// Minute. A null argument throws at Trim.
        /// </summary>
        public static TimeUnit Parse(string name) {
            // Strip leading and following whitespaces
            name = name.Trim().ToLowerInvariant();

            if (name.Equals("ps") || name.Equals("psec")) { return TimeUnit.Picosecond; }
            if (name.Equals("ns") || name.Equals("nsec")) { return TimeUnit.Nanosecond; }
            if (name.Equals("us") || name.Equals("usec")) { return TimeUnit.Microsecond; }
            if (name.Equals("ms") || name.Equals("msec")) { return TimeUnit.Millisecond; }
            if (name.Equals("cs") || name.Equals("csec")) { return TimeUnit.Centisecond; }
            if (name.Equals("ds") || name.Equals("dsec")) { return TimeUnit.Decisecond; }
            if (name.Equals("s") || name.Equals("sec")) { return TimeUnit.Second; }
            if (name.Equals("min") || name.Equals("minute")) { return TimeUnit.Minute; }
            if (name.Equals("h") || name.Equals("hour")) { return TimeUnit.Hour; }
            if (name.Equals("d") || name.Equals("day")) { return TimeUnit.Day; }
            // Unlike DataUnit.Parse, unmatched text maps to the shared Unknown instance, and the
            // input text is not kept.
            return TimeUnit.Unknown;
        }


    }
}
