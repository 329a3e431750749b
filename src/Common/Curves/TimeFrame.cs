using System;

namespace ValleVik.Common.Curves
{
    /// <summary>
    /// One time frame: its start and end in the given time unit.
    /// </summary>
    public class TimeFrame
    {
        public double Start;
        public double End;
        public TimeUnit Unit;

        public TimeFrame(double start, double end, TimeUnit unit)
        {
            Start = start;
            End = end;
            Unit = unit;
        }

        public double Mid
        {
            get { return (Start + End) / 2.0; }
        }

        public double Duration
        {
            get { return End - Start; }
        }
    }
}
