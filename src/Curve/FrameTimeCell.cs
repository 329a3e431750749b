/*
 * Holds one frame time value of one of four kinds (start, end, mid or a start–end span), which is
 * chosen at construction and kept in the readonly type field. Start and mid times are stored in
 * Value and end times in EndValue, and the typed accessors report through Logger when they are
 * used on a kind that lacks that time. The comparison operators, CompareTo and Equals all work per
 * kind: single-time kinds compare their one number, and spans are ordered by start and then by
 * end. The scaling operators build new cells of the same kind, and doOverlap tests either span
 * intersection or exact time equality.
 */
using System;
using System.Xml.Serialization;
using ValleVik.Common;

namespace ValleVik.Curve
{
    /// <summary>
    /// Cells of different kinds are not meant to be mixed: each binary operation logs a type
    /// mismatch and then branches only on the kind of its left operand or of this.
    /// </summary>
    public class FrameTimeCell : TableCell , IComparable
    {
        ///<summary>Constructor to create a time cell</summary>
        public FrameTimeCell(FrameTimetype type) {
            // Both stored times start at 0 until the matching property setter runs, which is how
            // the scaling operators fill new cells.
            this.type = type;
        }
        ///<summary>Constructor to create a time cell with start-end values</summary>
        public FrameTimeCell(FrameTimetype type, double start, double end) {
            this.type = type;
            // A reversed span is reported but kept as given, because nothing swaps start and end;
            // the kind is not checked here, so any kind receives both numbers.
            if (end < start)
                Logger.Log.Error(this, "Start time " + start + " is after end time " + end);
            Value = start;
            EndValue = end;
        }

        /// <summary>
        /// Decides which of Value and EndValue carries meaning and which typed accessor is allowed.
        /// </summary>
        public readonly FrameTimetype type;

        /// <summary>
        /// Holds the start time for START and START_END cells and the mid time for MID cells. It
        /// hides the base member of the same name, which the setters reach explicitly as
        /// base.Value.
        /// </summary>
        protected double Value;
        /// <summary>
        /// Holds the end time for END and START_END cells.
        /// </summary>
        protected double EndValue;

        ///<summary>Start time of the frame</summary>
        public double start_time {
            get {
                // A span also has a start time, so both START and START_END pass; on any other
                // kind the mismatch is reported and the read still goes to Value.
                if (type != FrameTimetype.START && type != FrameTimetype.START_END)
                    Logger.Log.Error(this, "Cell does not have start time");
                return Value;
            }
            set {
                if (type != FrameTimetype.START && type != FrameTimetype.START_END)
                    Logger.Log.Error(this, "Cell does not have start time");
                // The chained assignment writes the same number to the base member and to this
                // class's field, so code that reads the cell as a TableCell sees the new start
                // time.
                base.Value = this.Value = value;
            }
        }

        ///<summary>End time of a frame</summary>
        public double end_time {
            get {
                // END and START_END are the kinds that carry an end time.
                if (type != FrameTimetype.END && type != FrameTimetype.START_END)
                    Logger.Log.Error(this, "Cell does not have end time");
                return EndValue;
            }
            set {
                if (type != FrameTimetype.END && type != FrameTimetype.START_END)
                    Logger.Log.Error(this, "Cell does not have end time");
                // The end time lives only in EndValue, so for a span base.Value keeps showing the
                // start time.
                this.EndValue = value;
            }
        }

        ///<summary>Middle time of a frame</summary>
        public double mid_time {
            get {
                // Only MID cells carry a mid time; it shares the Value field with start times.
                if (type != FrameTimetype.MID)
                    Logger.Log.Error(this, "Cell does not have mid time");
                return Value;
            }
            set {
                if (type != FrameTimetype.MID)
                    Logger.Log.Error(this, "Cell does not have mid time");
                // Keeps base.Value in step, as the start_time setter does.
                base.Value = this.Value = value;
            }
        }

        ///<summary>Equality operator</summary>
        public static bool operator ==(FrameTimeCell cell, FrameTimeCell cell2)
        {
            // The casts to object make these reference checks instead of recursive calls to this
            // operator: two nulls are equal, and one null makes the result false.
            if ((object)cell2 == null) return ((object)cell == null);
            if ((object)cell == null) return false;

            // After a mismatch is logged, both cells are read through the left cell's kind, so the
            // right cell's accessor may log a second report.
            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // Spans are equal only when start and end both match exactly; doubles are compared
            // with no tolerance.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END)
                return (cell.start_time == cell2.start_time && cell.end_time == cell2.end_time);
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return cell.start_time == cell2.start_time;
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return cell.mid_time == cell2.mid_time;
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.end_time == cell2.end_time;
            // Reached only by an enum value outside the four declared kinds.
            return false;
        }
        ///<summary>Inequality operator</summary>
        public static bool operator !=(FrameTimeCell cell, FrameTimeCell cell2)
        {
            // Mirrors the null rules of ==: exactly one null makes the cells unequal.
            if ((object)cell2 == null) return ((object)cell != null);
            if ((object)cell == null) return true;

            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // A span differs when either its start or its end differs.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END)
                return (cell.start_time != cell2.start_time || cell.end_time != cell2.end_time);
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return (cell.start_time != cell2.start_time);
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return (cell.mid_time != cell2.mid_time);
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return (cell.end_time != cell2.end_time);
            return false;
        }

        ///<summary>Less than or equal operator</summary>
        public static bool operator <=(FrameTimeCell cell, FrameTimeCell cell2)
        {
            if ((object)cell == null || (object)cell2 == null)
                Logger.Log.Error(null, "Cannot compare null values.");
            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // Spans are ordered lexicographically and read through the fields directly, so no
            // accessor reports are made: (1,5) <= (1,6) is true because the starts tie and 5 <= 6,
            // and (2,0) <= (1,9) is false because 2 > 1.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                if (cell.Value < cell2.Value)
                    return true;
                else if (cell.Value == cell2.Value && cell.EndValue <= cell2.EndValue)
                    return true;
                else
                    return false;
            }
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return cell.start_time <= cell2.start_time;
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return cell.mid_time <= cell2.mid_time;
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.end_time <= cell2.end_time;
            return false;
        }
        ///<summary>Greater than or equal operator</summary>
        public static bool operator >=(FrameTimeCell cell, FrameTimeCell cell2)
        {
            if ((object)cell == null || (object)cell2 == null)
                Logger.Log.Error(null, "Cannot compare null values.");
            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // Mirror of <= for spans: (3,2) >= (3,2) is true, and (3,1) >= (3,2) is false.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                if (cell.Value > cell2.Value)
                    return true;
                else if (cell.Value == cell2.Value && cell.EndValue >= cell2.EndValue)
                    return true;
                else
                    return false;
            }
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return cell.start_time >= cell2.start_time;
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return cell.mid_time >= cell2.mid_time;
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.end_time >= cell2.end_time;
            return false;
        }

        ///<summary>Less than operator</summary>
        public static bool operator <(FrameTimeCell cell, FrameTimeCell cell2)
        {
            if ((object)cell == null || (object)cell2 == null)
                Logger.Log.Error(null, "Cannot compare null values.");
            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // Strict version, so equal spans give false: (1,5) < (1,5) is false, and (1,4) < (1,5)
            // is true.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                if (cell.Value < cell2.Value)
                    return true;
                else if (cell.Value == cell2.Value && cell.EndValue < cell2.EndValue)
                    return true;
                else
                    return false;
            }
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return cell.start_time < cell2.start_time;
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return cell.mid_time < cell2.mid_time;
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.end_time < cell2.end_time;
            return false;
        }
        ///<summary>Greater than operator</summary>
        public static bool operator >(FrameTimeCell cell, FrameTimeCell cell2)
        {
            if ((object)cell == null || (object)cell2 == null)
                Logger.Log.Error(null, "Cannot compare null values.");
            if (cell.type != cell2.type)
                Logger.Log.Error(null, "FrameTimeCell == operator: time type mismatch.");
            // (2,0) > (1,9) is true because the start decides before the end is looked at.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                if (cell.Value > cell2.Value)
                    return true;
                else if (cell.Value == cell2.Value && cell.EndValue > cell2.EndValue)
                    return true;
                else
                    return false;
            }
            if (cell.type == FrameTimeCell.FrameTimetype.START)
                return cell.start_time > cell2.start_time;
            if (cell.type == FrameTimeCell.FrameTimetype.MID)
                return cell.mid_time > cell2.mid_time;
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.end_time > cell2.end_time;
            return false;
        }

        ///<summary>Checks whether the given cell overlaps this cell.</summary>
        public bool doOverlap(FrameTimeCell cell)
        {
            // After a mismatch is logged, the switch below uses this cell's kind.
            if (cell.type != this.type)
                Logger.Log.Error(this, "FrameTimeCell: doOverlap: Time type mismach.");

            switch (type)
            {
                // Two spans overlap unless this one lies wholly after or wholly before the other,
                // and touching ends count as no overlap. For [5,8] against [2,5], 5 >= 5 and 8 >
                // 5, so the result is false. For [2,5] against [5,8], 2 < 5 and 5 <= 5, so the
                // result is false. For [3,4] against [2,5], neither test holds, so the result is
                // true.
                case FrameTimeCell.FrameTimetype.START_END:
                    // Both start and end cannot be after it's end
                    if (this.start_time >= cell.end_time && this.end_time > cell.end_time)
                        return false;
                    // Both start and end cannot be before start time
                    if (this.start_time < cell.start_time && this.end_time <= cell.start_time)
                        return false;

                    return true;
                // Single-time kinds overlap only at exactly the same time.
                case FrameTimeCell.FrameTimetype.START:
                    if (this.start_time == cell.start_time)
                        return true;
                    break;
                case FrameTimeCell.FrameTimetype.MID:
                    if (this.mid_time == cell.mid_time)
                        return true;
                    break;
                case FrameTimeCell.FrameTimetype.END:
                    if (this.end_time == cell.end_time)
                        return true;
                    break;
            }

            // Reached by the breaks when the single times differ.
            return false;
        }

        ///<summary>Multiply by floating-point number</summary>
        public static FrameTimeCell operator *(FrameTimeCell cell, double value)
        {
            // The object initializer runs the property setters, so the new cell also gets
            // base.Value set for START, MID and START_END; for example [2,4] * 1.5 gives [3,6].
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END) { start_time = cell.start_time * value, end_time = cell.end_time * value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.START) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.START) { start_time = cell.start_time * value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.MID) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.MID) { mid_time = cell.mid_time * value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.END) {
                // The new END cell leaves Value at 0 and scales only EndValue.
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.END) { end_time = cell.end_time * value };
            } else {
                // shouldn't come here
                return null;
            }
        }


        ///<summary>Divide by floating-point number</summary>
        public static FrameTimeCell operator /(FrameTimeCell cell, double value)
        {
            // Dividing by zero follows double arithmetic and yields infinity or NaN, not an
            // exception.
            if (cell.type == FrameTimeCell.FrameTimetype.START_END) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.START_END) { start_time = cell.start_time / value, end_time = cell.end_time / value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.START) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.START) { start_time = cell.start_time / value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.MID) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.MID) { mid_time = cell.mid_time / value };
            } else if (cell.type == FrameTimeCell.FrameTimetype.END) {
                return new FrameTimeCell(FrameTimeCell.FrameTimetype.END) { end_time = cell.end_time / value };
            } else {
                // shouldn't come here
                return null;
            }
        }

        ///<summary>Convert cell to double</summary>
        public static explicit operator double(FrameTimeCell cell)
        {
            // An END cell converts to its end time, and a span converts to its start time.
            if (cell.type == FrameTimeCell.FrameTimetype.END)
                return cell.EndValue;
            return cell.Value;
        }

        ///<summary>Compare to.
        ///</summary>
        public override int CompareTo(Object obj)
        {
            // When obj is not a FrameTimeCell, the as cast below yields null after this report.
            if (!(obj is FrameTimeCell))
                Logger.Log.Error(this, "Cannot compare FrameTimeCell to other than FrameTimeCell.");
            FrameTimeCell cell = obj as FrameTimeCell;
            if (this.type != cell.type)
                Logger.Log.Error(this, "Cannot compare between different frame time types.");

            // Stays 0 when the compared times are equal.
            int result = 0;
            switch(type){
                // Spans compare by start first and fall back to end only on a tie: (1,5) against
                // (1,7) gives -1, and (1,5) against (1,5) gives 0.
                case (FrameTimetype.START_END):
                    if (Value < cell.Value)
                        result = -1;
                    else if (Value > cell.Value)
                        result = 1;
                    else {
                        // Two independent checks; equal end times leave result at 0.
                        if (EndValue < cell.EndValue)
                            result = -1;
                        if (EndValue > cell.EndValue)
                            result = 1;
                    }
                    break;
                // END cells compare their EndValue only.
                case (FrameTimetype.END):
                    if (EndValue < cell.EndValue)
                        result = -1;
                    if (EndValue > cell.EndValue)
                        result = 1;
                    break;
                // START and MID fall through to the same branch because both kinds keep their time
                // in Value.
                case (FrameTimetype.START):
                case (FrameTimetype.MID):
                    // Start and mid types compare Value.
                    if (Value < cell.Value)
                        result = -1;
                    if (Value > cell.Value)
                        result = 1;
                    break;
            }
            return result;
        }

        public override String ToString()
        {
            // A span prints as its two times joined by " - ", for example "2 - 4", using the
            // default double formatting.
            if (type == FrameTimeCell.FrameTimetype.START_END) {
                return start_time + " - " + end_time;
            } else if (type == FrameTimeCell.FrameTimetype.START) {
                return start_time.ToString();
            } else if (type == FrameTimeCell.FrameTimetype.MID) {
                return mid_time.ToString();
            } else if (type == FrameTimeCell.FrameTimetype.END) {
                return end_time.ToString();
            } else {
                // Reached only by a value outside the declared kinds.
                return "";
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Equality is defined by the == operator, so it is kind-specific and compares values; a
        /// null or non-FrameTimeCell argument fails the is test and gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FrameTimeCell))
                return false;

            return ((obj as FrameTimeCell) == this);
        }

        /// <summary>
        /// START_END cells use both Value and EndValue, END cells use only EndValue, and START and
        /// MID cells use only Value.
        /// </summary>
        public enum FrameTimetype { START, END, MID, START_END };
    }


}
