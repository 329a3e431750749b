using System;
namespace ValleVik.Common {
    public class DataSeries : BaseSeries, IDataSeries {
        #region Constructors
        /// <summary>
        /// A series built without a unit uses DataUnit.Unknown.
        /// </summary>
        public DataSeries(int i) : base(i, DataUnit.Unknown) { }

        public DataSeries(double[] d) : base(d, DataUnit.Unknown) { }

        public DataSeries(float[] f) : base(f, DataUnit.Unknown) { }

        public DataSeries(int i, DataUnit u) : base(i,u) { }
        public DataSeries(double[] d, DataUnit u) : base(d, u) { }
        public DataSeries(float[] f, DataUnit u) : base(f,u) { }
        #endregion

        public double[] GetValues(DataUnit u) {
            return ValleVik.Common.Unit.ConvertValue(unit, u, values);
        }

        public new DataUnit Unit {
            get {
                return unit as DataUnit;
            }

        }

        public static explicit operator DataSeries(double[] d) {
            return new DataSeries(d);
        }

        /// <summary>
        /// end is exclusive: start 2 and end 5 copy elements 2, 3 and 4. If end is before start,
        /// the length is negative and allocating the array throws OverflowException.
        /// </summary>
        public IDataSeries GetSubSeries(int start, int end) {
            // Extra code here due to FxCop stating: "Array.Copy
            // should only be used when array bounds cannot be verified
            // statically; consider using for loop instead."

            // Which would leave GetSubSeries the same amount of lines
            // as it is now. So just readded the Array.Copy.
            int length = end - start;
            DataSeries a = new DataSeries(length, Unit);
            Array.Copy(GetValues(), start, a.GetValues(), 0, length);
            return a;
        }

        
        /// <summary>
        /// Copies the values and keeps the same unit object. Limits are not carried over to the
        /// clone.
        /// </summary>
        public override object Clone() {
            return new DataSeries(values.Clone() as double[],Unit);
        }
    }
}
