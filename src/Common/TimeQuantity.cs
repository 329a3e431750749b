/*
 * Pairs a value with a time unit. Adds and subtracts time quantities in the left operand's unit
 * and scales them by a plain number.
 */
using System;

namespace ValleVik.Common {
    /// <summary>
    /// Represents a time quantity as a value and corresponding time unit.
    /// </summary>
    public class TimeQuantity : Quantity {
        public TimeQuantity(double v, TimeUnit u) : base(v, u) { }

        public new TimeUnit Unit {
            get {
                return unit as TimeUnit;
            }
            set {
                unit = value;
            }
        }

        public static TimeQuantity operator +(TimeQuantity a, TimeQuantity b) {
            // If a is 5 and b converts to 3 in a's unit, the result is 8 in a's unit. Units that
            // can't be converted are logged, which throws under the default threshold.
            if (ValleVik.Common.Unit.AreConvertible(a.Unit, b.Unit)) {
                return new TimeQuantity(a.Value + b.Convert(a.Unit), a.Unit);
            }
            Logger.Log.Error("Can not add two quantities of types " + a.Unit + " and " + b.Unit);
            return a;
        }

        public static TimeQuantity operator -(TimeQuantity a, TimeQuantity b) {
            if (ValleVik.Common.Unit.AreConvertible(a.Unit, b.Unit)) {
                return new TimeQuantity(a.Value - b.Convert(a.Unit), a.Unit);
            }
            Logger.Log.Error("Can not subtract two quantities of types " + a.Unit + " and " + b.Unit);
            return a;
        }

        /// <summary>
        /// Only the value changes and the unit stays. Dividing by zero follows double rules and
        /// gives infinity or NaN rather than an exception.
        /// </summary>
        public static TimeQuantity operator /(TimeQuantity a, double b) {
            return new TimeQuantity(a.Value / b, a.Unit);
        }

        public static TimeQuantity operator *(TimeQuantity a, double b) {
            return new TimeQuantity(a.Value * b, a.Unit);
        }
    }
}
