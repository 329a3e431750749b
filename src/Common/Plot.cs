/*
 * Pairs a data series with a reference series of the same length, such as times for TimeDataSeries
 * or x values for DataPlot. Clone duplicates both series through their own Clone methods, and each
 * subclass overrides Clone so the copy keeps its type.
 */
using System;

namespace ValleVik.Common {
    #region Base Plot

    public class Plot : IPlot, ICloneable {
        protected readonly ISeries refValues;
        protected readonly IDataSeries values;

        public Plot(IDataSeries a, ISeries b) {
            // A length mismatch is logged as an error, which throws under the default logger
            // threshold. If the threshold lets it pass, the plot is still built and Length follows
            // the reference series.
            if (a.Length != b.Length) {
                Logger.Log.Error("Different number of time and data values");
            }
            values = a;
            refValues = b;
        }

        public IDataSeries Values {
            get { return values; }
        }

        /// <summary>
        /// Returns the Reference Series (by default) as a time series
        /// </summary>
        public ISeries ReferenceValues {
            get { return refValues; }
        }

        public int Length {
            get { return refValues.Length; }
        }

        #region IPlot Members
        IDataSeries IPlot.Values {
            get { return values; }
        }
        #endregion

        #region ICloneable Members

        public virtual object Clone() {
            return new Plot(values.Clone() as IDataSeries, refValues.Clone() as ISeries);
        }
        #endregion
    }

    #endregion

    #region TimeDataSeries
    public class TimeDataSeries : Plot, ITimeDataSeries {
        public TimeDataSeries(IDataSeries d, ITimeSeries t) : base(d, t) { }

        public new ITimeSeries ReferenceValues {
            get { return Times; }
        }

        public ITimeSeries Times {
            // The constructor accepts only an ITimeSeries, so this cast yields the series given
            // there.
            get { return refValues as ITimeSeries; }
        }

        public override object Clone() {
            return new TimeDataSeries(values.Clone() as IDataSeries, refValues.Clone() as ITimeSeries);
        }
    }
    #endregion

    #region DataPlot
    public class DataPlot : Plot, IDataPlot {
        /// <summary>
        /// Float and double arrays are wrapped in DataSeries with the unknown data unit.
        /// </summary>
        public DataPlot(float[] f, float[] x) : base(new DataSeries(f), new DataSeries(x)) { }

        public DataPlot(double[] d, double[] x) : base(new DataSeries(d), new DataSeries(x)) { }

        public DataPlot(IDataSeries y, IDataSeries x) : base(y, x) { }

        public override object Clone() {
            return new DataPlot(values.Clone() as IDataSeries, refValues.Clone() as IDataSeries);
        }

        public new IDataSeries ReferenceValues {
            get { return base.ReferenceValues as IDataSeries; }
        }
    }
    #endregion
}
