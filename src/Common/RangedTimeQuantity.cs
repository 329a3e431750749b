/*
 * A ranged quantity built from time quantities, whose Unit property exposes the value's unit as a
 * TimeUnit.
 */
namespace ValleVik.Common {
    public class RangedTimeQuantity : RangedQuantity {
        public RangedTimeQuantity(TimeQuantity q, TimeQuantity l, TimeQuantity h) : base(q,l,h) { }

        public new TimeUnit Unit {
            get { return base.Unit as TimeUnit; }
            set {
                base.Unit = value;
            }
        }
    }
}
