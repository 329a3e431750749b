/*
 * Wraps one double as a reference-type table value that can be compared with other cells or plain
 * doubles through operators, ordered through IComparable and scaled by multiplication. Equals and
 * the == operators treat NaN differently: Equals counts two NaN values as equal, while == follows
 * double comparison, where NaN never equals anything. WeightedTableCell adds a weight and a
 * weighted value, which is the product of value and weight set at construction. Its equality
 * requires both the value and the weight to match.
 */
using System;
using ValleVik.Common;
using System.Xml.Serialization;

namespace ValleVik.Curve
{
    /// <summary>
    /// A single numeric value of a table, with comparison operators
    /// against other cells and plain doubles.
    /// </summary>
    public class TableCell: IComparable
    {
        /// <summary>
        /// The cell is a reference type, so every holder of the same instance sees a write to this
        /// field.
        /// </summary>
        public double Value;

        public TableCell(double value)
        {
            Value = value;
        }

        /// <summary>
        /// Copies only the value, so the new cell can change without affecting the source.
        /// </summary>
        public TableCell(TableCell tablecell)
        {
            Value = tablecell.Value;
        }

        public TableCell()
        {
            // The value stays NaN until one is assigned, so ==, <, >, <= and >= against this cell
            // all return false and != returns true.
            Value = double.NaN;
        }

        #region Comparison


        public static bool operator !=(TableCell cell, double doubleValue)
        {
            return !(cell.Value == doubleValue);
        }

        /// <summary>
        /// Two nulls are equal, and a null is unequal to any cell. For two cells the doubles are
        /// compared with ==, so two NaN cells are unequal here although Equals treats them as
        /// equal.
        /// </summary>
        public static bool operator ==(TableCell cell, TableCell cell2)
        {
            if ((object)cell2 == null)
            {
                if ((object)cell == null)
                {
                    return true;
                }
                return false;
            } 
            if ((object)cell == null)
            {
                return false;
            }
            return cell.Value == cell2.Value;
        }

        /// <summary>
        /// Mirrors the null cases of == so that a != b is the opposite of a == b in each of the
        /// four null and non-null combinations.
        /// </summary>
        public static bool operator !=(TableCell cell, TableCell cell2)
        {
            if ((object)cell2 == null)
            {
                if ((object)cell == null)
                {
                    return false;
                }
                return true;
            }
            if ((object)cell == null)
            {
                return true;
            }
            return !(cell.Value == cell2.Value);
        }

        public static bool operator ==(TableCell cell, double doubleValue)
        {
            return cell.Value == doubleValue;
        }

        public static bool operator <(TableCell cell, double doubleValue)
        {
            return cell.Value < doubleValue;
        }

        public static bool operator >(TableCell cell, double doubleValue)
        {
            return cell.Value > doubleValue;
        }

        public static bool operator <=(TableCell cell, double doubleValue)
        {
            return cell.Value <= doubleValue;
        }

        public static bool operator >=(TableCell cell, double doubleValue)
        {
            return cell.Value >= doubleValue;
        }

        public static bool operator <=(TableCell cell, TableCell cell2)
        {
            return cell.Value <= cell2.Value;
        }

        public static bool operator >=(TableCell cell, TableCell cell2)
        {
            return cell.Value >= cell2.Value;
        }

        public static bool operator <(TableCell cell, TableCell cell2)
        {
            return cell.Value < cell2.Value;
        }

        public static bool operator >(TableCell cell, TableCell cell2)
        {
            return cell.Value > cell2.Value;
        }

        public static explicit operator double(TableCell cell)
        {
            return (double)cell.Value;
        }

        #endregion



        /// <summary>
        /// Type-safe returntype, checks NaN
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // First make sure the other object is a right type.
            TableCell other = obj as TableCell;
            // The as cast yields null for a null argument or for any type other than TableCell, so
            // both give false. A WeightedTableCell argument passes the cast and is compared on
            // Value alone.
            if (other == null) return false;

            // Then return result of the doublecheck.
            return DoubleCheck(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Check if both are NaN and if not whether they are not equal as well.
        /// </summary>
        /// <param name="first">First value in check.</param>
        /// <param name="second">Second value in check.</param>
        /// <returns>If equal or not.</returns>
        protected bool DoubleCheck(double first, double second)
        {
            // For example, NaN against NaN gives true, NaN against 1.0 gives false, and 2.0
            // against 2.0 falls through to == and gives true.
            if (double.IsNaN(first) && double.IsNaN(second)) return true;
            if (double.IsNaN(first) || double.IsNaN(second)) return false;
            return first == second;
        }

        /// <summary>
        /// Returns a new plain TableCell and leaves the operand unchanged, so a WeightedTableCell
        /// operand loses its weight. For example, a cell of 2.5 times 2 gives a new cell of 5.
        /// </summary>
        public static TableCell operator *(TableCell cell,double value)
        {
            return new TableCell(cell.Value * value);
        }


        #region Interfaces

        public virtual int CompareTo(object obj)
        {
            // Any argument that is not a TableCell throws, null included. double.CompareTo places
            // NaN below every number, so a sort puts NaN cells first.
            if(!(obj is TableCell))
                throw new JALTETORTableCellException("Cannot compare TableCell to other than TableCell.");
            return Value.CompareTo(((TableCell)obj).Value);
        }

        public virtual TableCell Clone()
        {
            // Produces a plain TableCell, also for a WeightedTableCell, because the subclass does
            // not override this method.
            return new TableCell(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion
    }
    public class WeightedTableCell : TableCell
    {
        public double Weight;
        public double WeightedValue { get; set; }

        /// <summary>
        /// The implicit base constructor first sets Value to NaN before it is overwritten here.
        /// WeightedValue is computed only once, so a value of 4 with a weight of 0.5 gives 2. Later
        /// writes to Value or Weight leave it unchanged.
        /// </summary>
        public WeightedTableCell(double value, double weight)
        {
            Value = value;
            Weight = weight;
            WeightedValue = value * weight;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public static bool operator ==(WeightedTableCell a, WeightedTableCell b)
        {
            // Two nulls are equal, and a null is unequal to any cell.
            if ((object)a == null) return (object)b == null;
            // A non-null left side is decided by Equals, which returns false for a null right side
            // because null is not a WeightedTableCell.
            return a.Equals(b);
        }

        public static bool operator !=(WeightedTableCell a, WeightedTableCell b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Values and weights are compared with double ==, so unlike TableCell.Equals, two NaN
        /// values make the cells unequal.
        /// </summary>
        public override bool Equals(object o)
        {
            try //crude,yes...
            {
                // A null or any other type than WeightedTableCell is not equal.
                return o is WeightedTableCell &&
                       Value == (o as WeightedTableCell).Value &&
                       Weight == (o as WeightedTableCell).Weight;
            }
            catch
            {
                throw new TPCIDWCFileException("Objects not mutually comparable");
            }
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so swapped pairs such as value 1 with weight 2 and value 2 with
            // weight 1 give the same hash.
            return Weight.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
