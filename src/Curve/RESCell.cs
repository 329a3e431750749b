/*
 * A table cell holding a numeric value with an optional spread, either a standard deviation or a
 * pair of confidence limits, where each unset spread field is held as NaN. Equality compares all
 * four numbers through DoubleCheck, and Clone carries every one of them over.
 */
using ValleVik.Common;

namespace ValleVik.Curve
{
    public class RESCell : TableCell
    {
        /// <summary>
        /// Standard deviation
        /// </summary>
        public double SD;
        /// <summary>
        /// Confidence Limit (upper)
        /// </summary>
        public double CL_upper;
        /// <summary>
        /// Confidence Limit (lower)
        /// </summary>
        public double CL_lower;

        /// <summary>
        /// Only the value is known here, so SD and both limits start as NaN.
        /// </summary>
        public RESCell(double value)
        {
            this.Value = value;
            this.SD = double.NaN;
            this.CL_upper = double.NaN;
            this.CL_lower = double.NaN;
        }
        /// <summary>
        /// Holds a value with its standard deviation, and both confidence limits stay NaN.
        /// </summary>
        public RESCell(double value, double sd)
        {
            this.Value = value;
            this.SD = sd;
            this.CL_lower = double.NaN;
            this.CL_upper = double.NaN;
        }
        /// <summary>
        /// The argument order is upper limit before lower limit, and SD stays NaN.
        /// </summary>
        public RESCell(double value, double cl_upper, double cl_lower)
        {
            this.Value = value;
            this.SD = double.NaN;
            this.CL_upper = cl_upper;
            this.CL_lower = cl_lower;
        }

        /// <summary>
        /// Returns false for null or any object that is not a RESCell. Otherwise all four fields
        /// must pass DoubleCheck, checked in this order: lower limit, upper limit, value, SD.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RESCell))
                return false;
            RESCell cell = obj as RESCell;
            if (!DoubleCheck(this.CL_lower, cell.CL_lower))
                return false;
            if (!DoubleCheck(this.CL_upper, cell.CL_upper))
                return false;
            if (!DoubleCheck(this.Value, cell.Value))
                return false;
            if (!DoubleCheck(this.SD, cell.SD))
                return false;
            return true;
        }

        public override TableCell Clone()
        {
            // Builds through the value-only constructor and then overwrites its NaN defaults, so
            // SD and both limits carry over to the copy.
            return new RESCell(this.Value) { CL_lower = this.CL_lower, CL_upper = this.CL_upper, SD = this.SD };
        }
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// All cells share one hash because Equals compares values through DoubleCheck, so
        /// value-equal cells always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return typeof(RESCell).GetHashCode();
        }
    }
}
