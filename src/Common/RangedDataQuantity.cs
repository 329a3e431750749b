/*
 * A ranged quantity built from data quantities, whose Unit property exposes the value's unit as a
 * DataUnit.
 */
namespace ValleVik.Common {
    public class RangedDataQuantity : RangedQuantity {
        public RangedDataQuantity(DataQuantity q, DataQuantity l, DataQuantity h) : base(q, l, h) { }

        public new DataUnit Unit {
            get { return base.Unit as DataUnit; }
            set {
                base.Unit = value;
            }
        }
    }
}
