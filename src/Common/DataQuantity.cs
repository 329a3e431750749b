/*
 * Pairs a value with a data unit and adds or subtracts two such quantities after converting the
 * right operand into the left operand's unit.
 */
using System;

namespace ValleVik.Common {
    /// <summary>
    /// Represents a data quantity as a value and corresponding data unit.
    /// </summary>
    public class DataQuantity : Quantity {
        public DataQuantity(double v, DataUnit u) : base(v, u) { }

        public new DataUnit Unit {
            get {
                return unit as DataUnit;
            }
            set {
                unit = value;
            }
        }

        /// <summary>
        /// The result keeps a's unit: if a is 5 and b converts to 3, the result is 8 in a's unit.
        /// Units that can't be converted are logged, which throws under the default threshold, so
        /// returning a happens only when the threshold lets Error through.
        /// </summary>
        public static DataQuantity operator +(DataQuantity a, DataQuantity b) {
            if (ValleVik.Common.Unit.AreConvertible(a.Unit, b.Unit)) {
                return new DataQuantity(a.Value + b.Convert(a.Unit), a.Unit);
            }
            Logger.Log.Error("Can not add two quantities of types " + a.Unit + " and " + b.Unit);
            return a;
        }

        public static DataQuantity operator -(DataQuantity a, DataQuantity b) {
            if (ValleVik.Common.Unit.AreConvertible(a.Unit, b.Unit)) {
                return new DataQuantity(a.Value - b.Convert(a.Unit), a.Unit);
            }
            Logger.Log.Error("Can not subtract two quantities of types " + a.Unit + " and " + b.Unit);
            return a;
        }
    }
}
