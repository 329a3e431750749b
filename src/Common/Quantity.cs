using System;
using System.Text;

namespace ValleVik.Common {
    /// <summary>
    /// Represents a physical quantity as a value and corresponding unit.
    /// </summary>
    public abstract class Quantity : IComparable<Quantity>, IComparable, IEquatable<Quantity>, IEquatable<double>, IConvertible, IQuantity, IValue<double> {
        public Unit Unit {
            get {
                return unit;
            }
            set {
                unit = value;
            }
        }

        public double Value {
            get {
                return val;
            }
            set {
                val = value;
            }
        }

        private double val;

        protected Unit unit;

        #region Constructors
        /// <summary>
        /// The unit is stored unchecked. Subclass constructors decide which unit types they accept.
        /// </summary>
        protected Quantity(double v, Unit u) {
            Value = v;
            unit = u;
        }
        #endregion

        /// <summary>
        /// Formats with the current culture: a value of 2.5 gives "2.5 " plus UnitString, or "2,5 "
        /// where comma is the decimal separator. A null unit throws NullReferenceException.
        /// </summary>
        public override String ToString() {
            return Value.ToString() + " " + unit.UnitString;
        }

        #region Explicit IConvertible Implementations
        /// <summary>
        /// Returns the TypeCode for the Value
        /// </summary>
        public TypeCode GetTypeCode() {
            // Always Double, because the number is stored as a double.
            return Value.GetTypeCode();
        }

        /// <summary>
        /// Converts the current Value to a Boolean.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies
        /// culture-specific formatting information.</param>
        public Boolean ToBoolean(IFormatProvider provider) {
            // These conversions act on the bare number and ignore the unit. The number is never
            // converted into another unit first.
            return ((IConvertible)this.Value).ToBoolean(provider);
        }

        /// <summary>
        /// Converts the current Value to a Byte.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Byte ToByte(IFormatProvider provider) {
            // Rounds like ToInt32 and throws OverflowException outside 0 to 255.
            return ((IConvertible)Value).ToByte(provider);
        }

        /// <summary>
        /// Converts the current Value to a Char.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Char ToChar(IFormatProvider provider) {
            // Double does not support conversion to Char, so this throws InvalidCastException.
            return ((IConvertible)Value).ToChar(provider);
        }

        /// <summary>
        /// Converts the current Value to a System.DateTime.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public DateTime ToDateTime(IFormatProvider provider) {
            // Double does not support conversion to DateTime, so this throws InvalidCastException.
            return ((IConvertible)Value).ToDateTime(provider);
        }

        /// <summary>
        /// Converts the current Value to a System.Decimal.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Decimal ToDecimal(IFormatProvider provider) {
            return ((IConvertible)Value).ToDecimal(provider);
        }

        /// <summary>
        /// Converts the current Value to a Double.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Double ToDouble(IFormatProvider provider) {
            return ((IConvertible)Value).ToDouble(provider);
        }

        /// <summary>
        /// Converts the current Value to a Int16.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Int16 ToInt16(IFormatProvider provider) {
            return ((IConvertible)Value).ToInt16(provider);
        }

        /// <summary>
        /// Converts the current Value to an Int32.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Int32 ToInt32(IFormatProvider provider) {
            // Rounds to nearest with halves to even, so 2.5 gives 2 and 3.5 gives 4. Values
            // outside the Int32 range throw OverflowException.
            return ((IConvertible)Value).ToInt32(provider);
        }

        /// <summary>
        /// Converts the current Value to an Int64.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Int64 ToInt64(IFormatProvider provider) {
            return ((IConvertible)Value).ToInt64(provider);
        }

        /// <summary>
        /// Converts the current Value to a SByte.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public SByte ToSByte(IFormatProvider provider) {
            return ((IConvertible)Value).ToSByte(provider);
        }

        /// <summary>
        /// Converts the current Value to a Float.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public Single ToSingle(IFormatProvider provider) {
            return ((IConvertible)Value).ToSingle(provider);
        }

        /// <summary>
        /// Converts the current Value to a System.String.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public string ToString(IFormatProvider provider) {
            // Unlike the other conversions, this appends the unit, matching ToString().
            return Value.ToString(provider) + " " + unit.UnitString;
        }

        /// <summary>
        /// Converts the current Value to a specified type.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        /// <param name="conversionType">The Type to which the value of this instance is converted.</param>
        public object ToType(Type conversionType, IFormatProvider provider) {
            // Only the number is converted; the unit is dropped.
            return ((IConvertible)Value).ToType(conversionType, provider);
        }

        /// <summary>
        /// Converts the current Value to an UInt16.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public UInt16 ToUInt16(IFormatProvider provider) {
            return ((IConvertible)Value).ToUInt16(provider);
        }

        /// <summary>
        /// Converts the current Value to an UInt32.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public UInt32 ToUInt32(IFormatProvider provider) {
            return ((IConvertible)Value).ToUInt32(provider);
        }

        /// <summary>
        /// Converts the current Value to an UInt64.
        /// </summary>
        /// <param name="provider">An System.IFormatProvider interface implementation that supplies 
        /// culture-specific formatting information.</param>
        public UInt64 ToUInt64(IFormatProvider provider) {
            return ((IConvertible)Value).ToUInt64(provider);
        }
        #endregion

        #region Explicit IComparable Implementations
        /// <summary>
        /// Compares this instance to another instance, and returns a boolean value indicating whether 
        /// the current instance is less than, equal to, or greater than the specified instance.
        /// </summary>
        /// <param name="other">The Quantity to compare to.</param>
        public int CompareTo(Quantity other) {
            // Converts other into this instance's unit before comparing, so quantities in
            // different units compare by amount. A null other throws NullReferenceException.
            return Value.CompareTo(Unit.ConvertValue(other.unit, unit, other.Value));
        }

        /// <summary>
        /// Compares this instance to another instance or object.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        public int CompareTo(Object obj) {
            // Another Quantity is compared by amount, as in CompareTo(Quantity). Any other obj goes
            // straight to Double.CompareTo, which takes a boxed double or null and throws
            // ArgumentException for any other type.
            Quantity q = obj as Quantity;
            if (q != null)
                return CompareTo(q);
            return Value.CompareTo(obj);
        }
        #endregion

        #region Explicit IEquatable Implementations
        /// <summary>
        /// Indicates whether the current instance is equal to another instance.
        /// </summary>
        /// <param name="other">The Quantity to compare to.</param>
        public bool Equals(Quantity other) {
            // Exact double equality after other is converted into this instance's unit.
            return Value.Equals(other.Convert(unit));
        }

        /// <summary>
        /// Indicates whether the underlying double value of this instance is equal to another double value of this instance.
        /// </summary>
        /// <param name="other">The double to compare to.</param>
        public bool Equals(double other) {
            // Compares the bare number only; the unit is ignored.
            return Value.Equals(other);
        }

        /// <summary>
        /// Returns the value converted to the given unit
        /// </summary>
        public double Convert(Unit to) {
            // Returns a number only. This instance keeps its own value and unit.
            return Unit.ConvertValue(unit, to, val);
        }
        #endregion

        /// <summary>
        /// Drops the unit and yields the stored number in whatever unit the quantity holds. A null
        /// quantity throws.
        /// </summary>
        public static implicit operator double (Quantity q) {
            return q.val;
        }

        /// <summary>
        /// Returns a Quantity with a value of type double and specified integral unit.
        /// </summary>
        /// <param name="q">A double which represents the value.</param>
        /// <param name="u">A Unit representing the given value's dimension.</param>
        public static Quantity Create(double q, Unit u) {
            // Any unit that is not a TimeUnit yields a DataQuantity. The as-cast gives it a null
            // unit when u is not a DataUnit either.
            if (u is TimeUnit)
                return new TimeQuantity(q, u as TimeUnit);
            else
                return new DataQuantity(q, u as DataUnit);
        }
    }
}
