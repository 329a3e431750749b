using System;

namespace ValleVik.Common {
    /// <summary>
    /// Decimal exponents of the SI prefixes.
    /// </summary>
    public enum SIFactor {
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        Centi = -2,
        Deci = -1,
        Kilo = 3,
        Mega = 6,
    }

    /// <summary>
    /// A named unit: a base unit, or a base unit rescaled by a factor. The factor is the multiplier
    /// toward the base, so a value v in this unit is v*factor in the base unit.
    /// </summary>
    public abstract class Unit {
        private readonly string name ;
        private readonly Unit baseUnit ;
        private readonly double factor ;

        protected Unit ( string s ) {
            name = s ;
            baseUnit = this ;
            factor = 1.0 ;
        }

        protected Unit ( Unit u, SIFactor f ) : this ( u, f, Prefix ( f ) + u.UnitString ) { }

        protected Unit ( Unit u, SIFactor f, string s ) : this ( u, Multiplier ( f ), s ) { }

        protected Unit ( Unit u, double f, string s ) {
            name = s ;
            baseUnit = u.BaseUnit ;
            factor = u.factor * f ;
        }

        public string UnitString {
            get { return name ; }
        }

        public Unit BaseUnit {
            get { return baseUnit ; }
        }

        // Written as a switch: DataUnit's static fields call the constructors during type initialisation.
        private static string Prefix ( SIFactor f ) {
            switch ( f ) {
                case SIFactor.Pico: return "p" ;
                case SIFactor.Nano: return "n" ;
                case SIFactor.Micro: return "u" ;
                case SIFactor.Milli: return "m" ;
                case SIFactor.Centi: return "c" ;
                case SIFactor.Deci: return "d" ;
                case SIFactor.Kilo: return "k" ;
                case SIFactor.Mega: return "M" ;
                default: return string.Empty ;
            }
        }

        private static double Multiplier ( SIFactor f ) {
            switch ( f ) {
                case SIFactor.Pico: return 1E-12 ;
                case SIFactor.Nano: return 1E-9 ;
                case SIFactor.Micro: return 1E-6 ;
                case SIFactor.Milli: return 1E-3 ;
                case SIFactor.Centi: return 1E-2 ;
                case SIFactor.Deci: return 1E-1 ;
                case SIFactor.Kilo: return 1E3 ;
                case SIFactor.Mega: return 1E6 ;
                default: return 1.0 ;
            }
        }

        /// <summary>
        /// True when both units rest on bases of the same name and type. Composite bases are built
        /// anew for each composite, so they are compared by name.
        /// </summary>
        public static bool AreConvertible ( Unit a, Unit b ) {
            if ( object.ReferenceEquals ( a, null ) || object.ReferenceEquals ( b, null ) ) return false ;
            return a.baseUnit.name == b.baseUnit.name && a.baseUnit.GetType ( ) == b.baseUnit.GetType ( ) ;
        }

        /// <summary>
        /// Converts v from one unit to the other. Units that can't be converted are an error.
        /// </summary>
        public static double ConvertValue ( Unit from, Unit to, double v ) {
            if ( object.ReferenceEquals ( from, to ) ) return v ;
            if ( !AreConvertible ( from, to ) ) {
                Logger.Log.Error ( null, "Cannot convert from unit " + from + " to unit " + to ) ;
                return v ;
            }
            return v * from.factor / to.factor ;
        }

        /// <summary>
        /// Converts v from one unit to the other, or gives fallback when they can't be converted.
        /// </summary>
        public static double ConvertValue ( Unit from, Unit to, double v, double fallback ) {
            if ( object.ReferenceEquals ( from, to ) ) return v ;
            if ( !AreConvertible ( from, to ) ) return fallback ;
            return v * from.factor / to.factor ;
        }

        /// <summary>
        /// Converts every value into a new array.
        /// </summary>
        public static double[] ConvertValue ( Unit from, Unit to, double[] v ) {
            double[] r = new double[v.Length] ;
            for ( int i = 0 ; i < v.Length ; i++ ) r[i] = ConvertValue ( from, to, v[i] ) ;
            return r ;
        }

        private static string Divide ( string a, string b ) {
            int i = a.IndexOf ( '/' ) ;
            if ( i < 0 ) return a + "/" + b ;
            return a.Substring ( 0, i ) + "/(" + a.Substring ( i + 1 ) + "*" + b + ")" ;
        }

        private static string Multiply ( string a, string b ) {
            int i = a.IndexOf ( '/' ) ;
            if ( i < 0 ) return a + "*" + b ;
            return a.Substring ( 0, i ) + "*" + b + a.Substring ( i ) ;
        }

        public static DataUnit operator / ( Unit a, Unit b ) {
            return new DataUnit ( new DataUnit ( Divide ( a.baseUnit.name, b.baseUnit.name ) ), a.factor / b.factor, Divide ( a.name, b.name ) ) ;
        }

        public static DataUnit operator * ( Unit a, Unit b ) {
            return new DataUnit ( new DataUnit ( Multiply ( a.baseUnit.name, b.baseUnit.name ) ), a.factor * b.factor, Multiply ( a.name, b.name ) ) ;
        }

        public static bool operator == ( Unit a, Unit b ) {
            if ( object.ReferenceEquals ( a, b ) ) return true ;
            if ( object.ReferenceEquals ( a, null ) || object.ReferenceEquals ( b, null ) ) return false ;
            return a.Equals ( b ) ;
        }

        public static bool operator != ( Unit a, Unit b ) {
            return !( a == b ) ;
        }

        /// <summary>
        /// Units are equal by value: the same name, convertible, and the same factor.
        /// </summary>
        public override bool Equals ( object obj ) {
            Unit u = obj as Unit ;
            if ( object.ReferenceEquals ( u, null ) ) return false ;
            return name == u.name && factor == u.factor && AreConvertible ( this, u ) ;
        }

        public override int GetHashCode ( ) {
            return name == null ? 0 : name.GetHashCode ( ) ;
        }

        public override string ToString ( ) {
            return name ;
        }
    }
}
