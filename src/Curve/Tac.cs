using System;
using System.Collections.Generic;
using System.Linq;
using ValleVik.Common;

namespace ValleVik.Curve
{
    /// <summary>
    /// Container for a single timeCourse with Timing information.
    /// </summary>
    public class TAC
    {
        /// <summary>
        /// Meta information about the TAC
        /// </summary>
        public CurveHeader Header;
        
        protected List<TableCell> cells;
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public TAC()
        {
            cells = new List<TableCell>();
            Header = new CurveHeader();
        }
        /// <summary>
        /// Clears the TAC so it's empty, but does not clear the header!!!!!
        /// </summary>
        public void Clear()
        {
            cells.Clear();
        }
        /// <summary>
        /// Adds a cell to the TAC
        /// </summary>
        /// <param name="cell"></param>
        public void Add(TableCell cell)
        {
            cells.Add(cell);
        }
        /// <summary>
        /// Constructs a TAC from a header and some cells.
        /// </summary>
        /// <param name="curh"></param>
        /// <param name="tcells"></param>
        public TAC(CurveHeader curh, TableCell[] tcells)
        {
            // The cells are copied by value into fresh TableCells, so a WeightedTableCell loses
            // its weight and changes to the input array do not reach this TAC.
            if (tcells == null)
                throw new TPCTACTableException("TAC: Input tacs can't be null.");
            if (curh == null)
            {
                Header = new CurveHeader();
            }
            else
            {
                Header = curh;
            }
            cells = new List<TableCell>();
            foreach (TableCell tc in tcells)
            {
                TableCell cell = new TableCell();
                cell.Value = tc.Value;
                cells.Add(cell);
            }
        }

        /// <summary>
        /// Constrcutor with one argument
        /// </summary>
        /// <param name="cc"></param>
        public TAC(TAC cc)
        {
            if (cc == null)
                throw new TPCTACTableException("TAC: Input tacs can't be null.");
            SetData(cc);
            
        }
        /// <summary>
        /// Method that can be used to start reading new data into an object.
        /// The header of the given TAC is shared, not copied.
        /// </summary>
        /// <param name="cc"></param>
        public void SetData(TAC cc)
        {
            // The header is shared and not cloned, so edits to it show in both TACs; only the
            // cells are copied.
            Header = cc.Header;
            if (cc.cells == null) throw new TPCTACTableException("TAC: Input tacs can't be null.");
            cells = new List<TableCell>();
            foreach (TableCell tc in cc.cells)
            {
                TableCell cell = new TableCell();
                cell.Value = tc.Value;
                cells.Add(cell);
            }
        }

        /// <summary>
        /// Returns an array containing a double of each TableCell
        /// </summary>
        /// <returns></returns>
        public double[] GetValues()
        {
            List<double> values = new List<double>();
            for (int i = 0; i < cells.Count; i++)
            {
                values.Add(cells[i].Value);
            }
            return values.ToArray();
        }
   
        /// <summary>
        /// Static method that allows to compare TAC's but can't override the == operator because
        /// it is a non-static class.
        /// This method should not be used anymore, but still used in a few places.
        /// </summary>
        public static bool Equals(TAC first, TAC second)
        {
            if (first == null || second == null)
                throw new TPCTACTableException("Cannot compare TACs. (Null reference_times)");

            // Cell counts are compared before the null check that follows, so a null cells list
            // throws here.
            if (first.cells.Count != second.cells.Count)
                return false;
            
            if (first.cells != null && second.cells != null)
            {

                if (first.cells.Count != second.cells.Count)
                    return false;

                for (int j = 0; j < first.cells.Count; j++)
                {
                    if (first.cells[j].Value != second.cells[j].Value)
                        return false;
                }
            }
            if (first.Header != null || second.Header != null)
            {
                if (first.Header != null && second.Header != null)
                {
                    return first.Header.Equals(second.Header);
                } else return false;
            }
            return true;
        }

        /// <summary>
        /// Cast to double array
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static explicit operator double[](TAC t)
        {
            int length = t.cells.Count;
            double[] values = new double[length];
            for (int i = 0; i < length; i++) { values[i] = (double)t.cells[i]; }
            return values;
        }

        /// <summary>
        /// Cast to (filtering) vector (for quick mathematical operations)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static explicit operator Vector(TAC t)
        {
            int length = t.cells.Count;
            Vector values = new Vector(length);
            for (int i = 0; i < length; i++) { values[i] = (double)t.cells[i]; }
            return values;
        }

        /// <summary>
        /// Header followed by the values, one per line
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = "";
            // Each value is followed by "\n". The header text is prepended without an added
            // separator.
            if(Header != null)
                result = Header.ToString(); 
            foreach (TableCell c in cells)
            {
                result = result + c.Value.ToString() + "\n";
            }
            return result;
        }
        /// <summary>
        /// Indexer for the TAC, allows direct access to the underlying List of TableCells.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public TableCell this[int i]
        {
            get
            {
                // Returns the stored cell itself, so setting Value through it changes this TAC.
                return cells[i];
            }
        }
        /// <summary>
        /// Explict conversion of a TableCell array to a TAC
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static explicit operator TAC(TableCell[] list)
        {
            //arrays can't be implicitly converted, *though they should*!
            return new TAC(new CurveHeader(),list); 
        }
        /// <summary>
        /// Returns length of the TimeCourse contained in the TAC
        /// </summary>
        public int Length
        {
            get { return cells.Count; }
        }

        public TableCell[] ToArray()
        {
            // A new array, but of the same cell objects, so changes to the cells are shared.
            return cells.ToArray();
        }
    }
}
