/*
 * Keeps a value and its low and high limits as three separate Quantity objects.
 */
namespace ValleVik.Common {
    /// <summary>
    /// Represents a Quantity with a minimum and maximum as a Quantity
    /// </summary>
    public abstract class RangedQuantity : IQuantity, IRangeValue<double>, IValue<double> {
        private Quantity quantity;
        private Quantity low;
        private Quantity high;

        /// <summary>
        /// The three quantities are stored as given, not copied, so the setters below change the
        /// caller's objects. A unit mismatch is only logged, which throws under the default logger
        /// threshold.
        /// </summary>
        public RangedQuantity(Quantity q, Quantity l, Quantity h) {
            if (!ValleVik.Common.Unit.AreConvertible(q.Unit, l.Unit) || !ValleVik.Common.Unit.AreConvertible(q.Unit, h.Unit)) {
                Logger.Log.Error("Limits not convertible to the value type");
            }
            quantity = q;
            low = l;
            high = h;
        }

        public double Minimum {
            get {
                return low.Value;
            }
            set {
                // Sets the limit's value in the limit's own unit, without converting it to the
                // value's unit.
                low.Value = value;
            }
        }

        public double Maximum {
            get {
                return high.Value;
            }
            set {
                high.Value = value;
            }
        }

        public static implicit operator double (RangedQuantity r) {
            return r.quantity.Value;
        }

        public static implicit operator Quantity(RangedQuantity r) {
            return r.quantity;
        }

        public Unit Unit {
            get { return quantity.Unit; }
            // Changes only the value's unit, not Value or the limits, so no conversion takes
            // place.
            set { quantity.Unit = value; }
        }

        public double Value {
            get { return quantity.Value; }
            set { quantity.Value = value; }
        }
    }
}
