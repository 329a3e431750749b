/*
 * Stores a series of intervals as parallel start and end arrays, and sets each value of the
 * underlying time series to its interval's midpoint. The constructors take the ends directly,
 * build them as start plus duration, or copy them from float arrays. Set writes one interval after
 * converting it from a given unit, then recomputes its midpoint. Durations are worked out on first
 * request and cached until Set changes an interval.
 */
using System;

namespace ValleVik.Common
{
    // an implementation of TimeSeries for which the values all lie between
    // a start and end time
    public class StartEndTimeSeries : TimeSeries, IStartEndTimeSeries 
    {
        double[] ends;
        double[] starts;
        double[] durations;



        /// <summary>
        /// The arrays passed in are kept by reference, not copied; with useDurations, d is held as
        /// the duration cache. For example, starts {0, 10} with durations {4, 6} give ends {4, 16}
        /// and values {2, 13}.
        /// </summary>
        public StartEndTimeSeries(double[] s, double[] d, TimeUnit u, bool useDurations): base(s.Length, u)
        {
            starts = s;


            if(!useDurations)
            {
                ends = d;
            } else
            {
                durations = d;
                ends = new double[s.Length];
                for (int i = 0; i < Length; ++i)
                    ends[i] = starts[i] + durations[i];    
            }

            for (int i = 0; i < Length; ++i)
                values[i] = (starts[i] + ends[i]) * 0.5;
            

        }

        public StartEndTimeSeries(double[] s, double[] e, TimeUnit u): this( s,  e,  u,false) {}
        /// <summary>
        /// Both arrays are zero-filled, so every midpoint starts at 0; GetSubSeries fills them in
        /// afterwards.
        /// </summary>
        public StartEndTimeSeries(int l, TimeUnit u): this(new double[l],new double[l],u) {}
        /// <summary>
        /// Each float array is widened into a new double array, copying Length elements, so e must
        /// be at least as long as s.
        /// </summary>
        public StartEndTimeSeries(float[] s, float[] e, TimeUnit u): base(s.Length,u)
        {
            starts = new double[s.Length];
            ends = new double[e.Length];

            Array.Copy(s, starts, Length);
            Array.Copy(e, ends, Length);

            for (int i = 0; i < Length; ++i)
                values[i] = (starts[i] + ends[i]) * 0.5;
        }


       


     



        #region IStartEndTimeSeries Members


        public ITimeSeries StartTimes
        {
            get { return new TimeSeries(starts, unit as TimeUnit); }
        }

        public ITimeSeries EndTimes
        {
            get { return new TimeSeries(ends, unit as TimeUnit); }
        }

        public IMidTimeSeries MidTimes
        {
            // The series itself is returned, since its values already hold the midpoints.
            get { return this; }
        }

        public ITimeSeries Durations
        {
            get {

                // The cache is built from end minus start and reused until Set clears it.
                if (durations == null)
                {
                    durations = new double[Length];
                    for (int i = 0; i < Length; ++i)
                        durations[i] = Duration(i);
                }

                return new TimeSeries(durations,Unit) ; }
        }

        public double Duration(int i)
        {
            return ends[i] - starts[i];
        }

        public void Set(int i, double start, double end, TimeUnit unit)
        {

            // Each value is converted from the caller's unit into the series' own unit, so mixed
            // units can be written safely.
            starts[i] = ValleVik.Common.Unit.ConvertValue(unit, Unit, start);
            ends[i] = ValleVik.Common.Unit.ConvertValue(unit, Unit, end);
            values[i] = (starts[i] + ends[i]) * 0.5;
            // This clears the cache so that the next Durations call reflects the new interval.
            durations = null;
        }

    

        #endregion

        #region ISeries Members

        Unit ISeries.Unit
        {
            get { return unit ; }
        }

        #endregion

        public override ITimeSeries GetSubSeries(int start, int end)
        {
            // end is exclusive: start 2 and end 5 copy the entries at indexes 2, 3 and 4.
            int segment = end - start;
            StartEndTimeSeries copy = new StartEndTimeSeries(segment, this.Unit);

            Array.Copy(this.ends, start, copy.ends, 0, segment);
            Array.Copy(this.starts, start, copy.starts, 0, segment);
            Array.Copy(this.GetValues(), start, copy.GetValues(), 0, segment);

            return copy;

        }

        public override object Clone()
        {
            // The arrays are cloned so the copy shares no storage; the duration cache is left
            // behind and rebuilt on demand.
            return new StartEndTimeSeries((double[])starts.Clone(), (double[])ends.Clone(), Unit);
        }
    }
}
