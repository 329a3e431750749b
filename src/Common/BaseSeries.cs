/*
 * Holds a series of doubles along with the unit they are stored in. Raw access, unit-converting
 * reads, the indexers and the IList<double> and IEnumerable members all work on one backing array.
 * Changes made through the indexer or through the array that GetValues() returns therefore show up
 * in the series. Subclasses supply Clone and typed unit views.
 */
using System;
using System.Collections.Generic;

namespace ValleVik.Common {
    public abstract class BaseSeries : ISeries, ICloneable, IList<double> {
        protected Unit unit;
        /// <summary>
        /// A constructor sets this once. The double[] constructor keeps the caller's array itself,
        /// so the caller and the series share storage.
        /// </summary>
        protected double[] values;
        /// <summary>
        /// Stored and returned as given; nothing in this class reads it.
        /// </summary>
        protected RangedQuantity limits;

        protected BaseSeries(int i, Unit u) {
            unit = u;
            values = new double[i];
        }

        protected BaseSeries(double[] d, Unit u) {
            values = d;
            unit = u;
        }

        protected BaseSeries(float[] f, Unit u) {
            // Each float is widened to a double in a new array that the series owns.
            values = Array.ConvertAll<float, double>(f, Convert.ToDouble);
            unit = u;
        }

        /// <summary>
        /// Takes the other series' values as converted into u, so the new series stores them in
        /// that unit.
        /// </summary>
        protected BaseSeries(ISeries s, Unit u) : this(s.GetValues(u), u) { }

        public double[] GetValues(Unit u) {
            return Unit.ConvertValue(unit, u, values);
        }

        /// <summary>
        /// Returns the backing array itself in the stored unit, so writing into it changes the
        /// series.
        /// </summary>
        public double[] GetValues() {
            return values;
        }

        public Unit Unit {
            get {
                return unit;
            }
        }

        public int Length {
            get {
                return values.Length;
            }
        }

        public abstract object Clone();

        public RangedQuantity Limits {
            get {
                return limits;
            }
            set {
                limits = value;
            }
        }

        public double this[int index] {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public double GetValue(int i) {
            return values[i];
        }

        /// <summary>
        /// Converts one element from the stored unit to u on read. There is no setter, so writes go
        /// through the single-index indexer in the stored unit.
        /// </summary>
        public double this[int i, Unit u] {
            get { return Unit.ConvertValue(unit, u, values[i]); }
        }

        #region IList<double> Members

        public int IndexOf(double item) {
            return ((IList<double>)values).IndexOf(item);
        }

        public void Insert(int index, double item) {
            ((IList<double>)values).Insert(index, item);
        }

        public void RemoveAt(int index) {
            ((IList<double>)values).RemoveAt(index);
        }

        #endregion

        #region ICollection<double> Members

        public void Add(double item) {
            ((ICollection<double>)values).Add(item);
        }

        public void Clear() {
            ((ICollection<double>)values).Clear();
        }

        public bool Contains(double item) {
            return ((ICollection<double>)values).Contains(item);
        }

        public void CopyTo(double[] array, int arrayIndex) {
            ((ICollection<double>)values).CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return Length; }
        }

        public bool IsReadOnly {
            get { return ((ICollection<double>)values).IsReadOnly; }
        }

        public bool Remove(double item) {
            return ((ICollection<double>)values).Remove(item);
        }

        #endregion

        #region IEnumerable<double> Members

        public IEnumerator<double> GetEnumerator() {
            return ((IEnumerable<double>)values).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return ((IEnumerable<double>)values).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Same as GetValues(): yields the backing array, not a copy.
        /// </summary>
        public static explicit operator double[] (BaseSeries s) {
            return s.GetValues();
        }
    }
}
