using System;

namespace ValleVik.Common.Curves
{
    /// <summary>
    /// List of time frames. Typically will be numbered sequentially from zero.
    /// </summary>
    public class TimeSeries
    {
        private TimeFrame[] frames;

        /// <summary>
        /// Holds the given frames, in their order.
        /// </summary>
        public TimeSeries(TimeFrame[] f)
        {
            frames = f;
        }

        /// <summary>
        /// Obtains the marked time frame obtained by index.
        /// </summary>
        /// <param name="i">Index of time frame to obtain</param>
        /// <returns>Time frame correspondig to requested index.</returns>
        public TimeFrame this[int i]
        {
            get { return frames[i]; }
            // Replaces the frame in place without copying or reordering, so callers must keep
            // frames sequential themselves. Out-of-range indices throw IndexOutOfRangeException.
            set { frames[i] = value;  }
        }

        /// <summary>
        /// Get the starting time of all time frames.
        /// </summary>
        /// <param name="tu">Requested unit in which to return the results</param>
        /// <returns>Array of real numbers indicating the starting times of all the time frames.</returns>
        public double[] GetStartTimes(TimeUnit tu)
        {
            // Each frame is converted from its own unit, so frames stored in mixed units still
            // come back in the one requested unit tu.
            return Array.ConvertAll(frames, t => Unit.ConvertValue(t.Unit, tu, t.Start));
        }

        /// <summary>
        /// Get the ending time of all time frames.
        /// </summary>
        /// <param name="tu">Requested unit in which to return the results</param>
        /// <returns>Array of real numbers indicating the ending times of all the time frames.</returns>
        public double[] GetEndTimes(TimeUnit tu)
        {
            return Array.ConvertAll(frames, t => Unit.ConvertValue(t.Unit, tu, t.End));
        }

        /// <summary>
        /// Get the middle of all time frames.
        /// </summary>
        /// <param name="tu">Requested unit in which to return the results</param>
        /// <returns>Array of real numbers indicating the mid points of all the time frames.</returns>
        public double[] GetMidTimes(TimeUnit tu)
        {
            return Array.ConvertAll(frames, t => Unit.ConvertValue(t.Unit, tu, t.Mid));
        }

        /// <summary>
        /// Get the duration of all time frames.
        /// </summary>
        /// <param name="tu">Requested unit in which to return the results</param>
        /// <returns>Array of real numbers indicating the durations of all the time frames.</returns>
        public double[] GetDurations(TimeUnit tu)
        {
            // The result has one entry per frame, in frame order, so it lines up index-for-index
            // with the other Get* arrays.
            return Array.ConvertAll(frames, t => Unit.ConvertValue(t.Unit, tu, t.Duration));
        }
    }
}
