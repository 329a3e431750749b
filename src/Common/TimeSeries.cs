using System;

namespace ValleVik.Common {
    /// <summary>
    /// A series of time values. MidTimeSeries also implements the
    /// ITimeSeries interface, so it derives from this class.
    /// </summary>
    public class TimeSeries : BaseSeries, ITimeSeries {

        /// <summary>
        /// A series built without a unit uses TimeUnit.Unknown.
        /// </summary>
        public TimeSeries(int i) : base(i, TimeUnit.Unknown) { }

        public TimeSeries(float[] f) : base(f, TimeUnit.Unknown) { }

        public TimeSeries(double[] d) : base(d, TimeUnit.Unknown) { }

        public TimeSeries(int i, TimeUnit u) : base(i, u) { }

        public TimeSeries(double[] d, TimeUnit u) : base(d, u) { }

        #region ITimeSeries

        public new TimeUnit Unit {
            get {
                return unit as TimeUnit;
            }
        }

        public double[] GetValues(TimeUnit u) {
            return base.GetValues(u);
        }

        /// <summary>
        /// end is exclusive: start 2 and end 5 copy elements 2, 3 and 4. MidTimeSeries does not
        /// override this, so its sub-series is a plain TimeSeries.
        /// </summary>
        public virtual ITimeSeries GetSubSeries(int start, int end) {
            // Extra code here due to FxCop stating: "Array.Copy
            // should only be used when array bounds cannot be verified
            // statically; consider using for loop instead."

            // Which would leave GetSubSeries the same amount of lines
            // as it is now. So just readded the Array.Copy.
            int length = end - start;
            TimeSeries a = new TimeSeries(length, Unit);
            Array.Copy(GetValues(), start, a.GetValues(), 0, length);
            return a;
        }


        public override object Clone() {
            return new TimeSeries(values.Clone() as double[], Unit);
        }
        #endregion
    }

    /// <summary>
    /// A time series that returns itself as its own mid times.
    /// </summary>
    public class MidTimeSeries : TimeSeries, IMidTimeSeries {

        public MidTimeSeries(int i) : this(i, TimeUnit.Unknown) { }

        public MidTimeSeries(int i, TimeUnit u) : base(i, u) { }

        public MidTimeSeries(double[] midTimes, TimeUnit unit) : base(midTimes, unit) { }

        #region IMidTimeSeries

        public IMidTimeSeries MidTimes {
            get {
                return this;
            }
        }
        #endregion

        #region ISeries Members

        /// <summary>
        /// These explicit interface members route ISeries, ITimeSeries and IMidTimeSeries calls to
        /// the same array and unit that the public members use.
        /// </summary>
        Unit ISeries.Unit {
            get { return unit; }
        }
        #endregion

        #region ITimeSeries members

        IMidTimeSeries IMidTimeSeries.MidTimes {
            get { return this; }
        }

        double[] ITimeSeries.GetValues(TimeUnit u) {
            return GetValues(u);
        }

        TimeUnit ITimeSeries.Unit {
            get { return unit as TimeUnit; }
        }

        double[] ISeries.GetValues(Unit u) {
            return base.GetValues(u);
        }

        double[] ISeries.GetValues() {
            return GetValues();
        }
        #endregion

        /// <summary>
        /// Copies the values and keeps the time unit, so the clone is again a MidTimeSeries.
        /// </summary>
        public override object Clone() {
            return new MidTimeSeries(values.Clone() as double[], Unit);
        }
    }
}
