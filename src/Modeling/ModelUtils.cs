/*
 * Numeric helpers for curves: linear interpolation of one curve at another's sample points, half
 * time steps, and a cumulative trapezoid integral. The Interpolate overloads on plots and series
 * first convert units, then all pass to the double[] overload, which finds its bracket through
 * FindInterpolationIndex. HalfTimeDifs and CalcRefIntegral take times in minutes.
 */
using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public static class ModelUtils
    {
        public static IDataPlot Interpolate(IDataPlot plot, IDataSeries p)
        {
            double[] result = Array.ConvertAll(p.GetValues(), delegate(double d) { return Interpolate(plot, d, p.Unit, plot.Values.Unit); });
            return new DataPlot(new DataSeries(result, plot.Values.Unit), p);
        }

        public static ITimeDataSeries Interpolate(ITimeDataSeries plot, ITimeSeries p)
        {
            double[] result = Array.ConvertAll(p.GetValues(), delegate(double d) { return Interpolate(plot, d, p.Unit, plot.Values.Unit); });
            return new TimeDataSeries(new DataSeries(result, plot.Values.Unit), p);
        }

        public static ITimeDataSeries Interpolate(ITimeDataSeries plot, ITimeSeries p, DataUnit u)
        {
            double[] result = Array.ConvertAll(p.GetValues(), delegate(double d) { return Interpolate(plot, d, p.Unit, u); });
            return new TimeDataSeries(new DataSeries(result, u), p);
        }

        public static IPlot Interpolate(IPlot plot, ISeries p)
        {
            double[] result = Array.ConvertAll(p.GetValues(), delegate(double d) { return Interpolate(plot, d, p.Unit, plot.Values.Unit); });
            return new Plot(new DataSeries(result, plot.Values.Unit), p);
        }

        public static double Interpolate(IPlot plot, double p)
        {
            return Interpolate(plot.ReferenceValues.GetValues(), plot.Values.GetValues(), p);
        }

        /// <summary>
        /// Reads the plot's x values in xUnit, so a sample point given in xUnit compares directly,
        /// and reads its y values in yUnit.
        /// </summary>
        public static double Interpolate(IPlot plot, double p, Unit xUnit, Unit yUnit)
        {
            return Interpolate(plot.ReferenceValues.GetValues(xUnit), plot.Values.GetValues(yUnit), p);
        }

        public static double Interpolate(IPlot plot, double p, Unit xUnit)
        {
            return Interpolate(plot.ReferenceValues.GetValues(xUnit), plot.Values.GetValues(), p);
        }

        public static double Interpolate(double[] xValues, double[] yValues, double p) { return Interpolate(xValues, yValues, p, true); }

        /// <summary>
        /// xValues must be ascending for the binary search. Between points the result is linear: x
        /// 0 and 10 with y 0 and 100 give 40 at p 4.
        /// </summary>
        public static double Interpolate(double[] xValues, double[] yValues, double p, bool useConstExt)
        {
            int indLow = FindInterpolationIndex(xValues, p);

            // p lies below the first x, so the value ramps linearly from the origin to the first
            // point. It is 0 instead when p is negative, the first x is 0, or the first x exceeds
            // half the second. For x 2 and 5 with y0 10, p 1 gives 5, while x 4 and 5 give 0. An
            // empty xValues throws at xValues[0].
            if (indLow < 0)
            {
                 double reference = xValues[0];

                // this is an extrapolation
                if (p < 0 || reference == 0 || (xValues.Length > 1) && (2.0 * reference > xValues[1]))
                {
                    return 0.0;
                }

                return (p * yValues[0]) / reference;
            }

            // p lies at or beyond the last x: with useConstExt the last y is returned, otherwise
            // the line through the last two points is extended.
            if (indLow == xValues.Length - 1)
            {
                if (useConstExt) { return yValues[indLow]; }
                --indLow;
            }

            double pLow = xValues[indLow];
            double vLow = yValues[indLow];

            if (pLow == p) { return vLow; }

            ++indLow;
            double pHigh = xValues[indLow];
            double vHigh = yValues[indLow];

            if (pHigh == p) { return vHigh; }

            return vLow + (p - pLow) * ((vHigh - vLow) / (pHigh - pLow));
        }

        /// <summary>
        /// Binary search keeping d[l] &lt; p &lt; d[u]. Returns the index of an exact match, else
        /// the last index below p, or -1 when p is below all; for d 1, 3, 5 and p 4 it returns 1.
        /// </summary>
        private static int FindInterpolationIndex(double[] d, double p)
        {
            int l = -1;
            int u = d.Length;
            while (u - l > 1)
            {
                int m = (l + u) / 2;
                double x = d[m];

                if (x < p) { l = m; }
                else if (x == p) { return m; }
                else { u = m; }
            }
            return l;
        }

        /// <summary>
        /// Each entry is half the gap to the previous time; the first is half its own time when
        /// positive, else 0. Times 2, 6 and 10 minutes give 1, 2 and 2.
        /// </summary>
        public static ITimeSeries HalfTimeDifs(ITimeSeries ts)
        {
            double[] tms = ts.GetValues(TimeUnit.Minute);
            double[] result = new double[tms.Length];

            if (result.Length > 0)
            {
                for (int i = 1; i < tms.Length; ++i)
                {
                    result[i] = (tms[i] - tms[i - 1]) * 0.5;
                }

                result[0] = tms[0] > 0 ? tms[0] * 0.5 : 0;
            }
            return new TimeSeries(result, TimeUnit.Minute);
        }

        /// <summary>
        /// Cumulative trapezoid integral whose first interval runs from time 0 and value 0 up to
        /// the first sample: times 2 and 4 with values 10 and 20 give 10 and 40. The unit becomes u
        /// times minutes, and an empty series throws at t[0].
        /// </summary>
        public static ITimeDataSeries CalcRefIntegral(ITimeDataSeries s, DataUnit u)
        {
            double[] t = s.Times.GetValues(TimeUnit.Minute);

            double[] values = s.Values.GetValues(u);

            double[] integral = new double[s.Length];

            double hdt = t[0] > 0 ? t[0] * 0.5 : 0;

            double intg = hdt * values[0];
            integral[0] = intg;

            for (int i = 1; i < s.Length; ++i)
            {
                hdt = (t[i] - t[i - 1]) * 0.5;
                intg += (values[i] + values[i - 1]) * hdt;
                integral[i] = intg;
            }

            return new TimeDataSeries(new DataSeries(integral, u * TimeUnit.Minute), new MidTimeSeries(t, TimeUnit.Minute));
        }
    }
}
