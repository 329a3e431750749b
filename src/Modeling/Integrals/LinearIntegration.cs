using System;
using ValleVik.Common;
using Math=System.Math;

namespace ValleVik.Modeling.Integrals
{
    /// <summary>
    /// Running integrals of frame or sample data, plus a direct discrete Fourier transform.
    /// </summary>
    public class LinearIntegration
    {
        /// <summary>
        /// Integrate from given frames, very crudely assuming that the rate is constant inside frames.
        /// </summary>
        /// <param name="frameTimes"></param>
        /// <param name="data"></param>
        /// <param name="integralTimes">the result is integrated until these times</param>
        /// <returns></returns>
        public static ITimeDataSeries IntegrateFrames(IStartEndTimeSeries frameTimes, IDataSeries data,
                                                      ITimeSeries integralTimes)
        {
            double[] integrated = new double[integralTimes.Length];

            double[] d_data = data.GetValues();
            double[] xx = integralTimes.GetValues();

            double[] frame_starts = frameTimes.StartTimes.GetValues(integralTimes.Unit);
            double[] frame_ends = frameTimes.EndTimes.GetValues(integralTimes.Unit);
            double[] durations = frameTimes.Durations.GetValues(integralTimes.Unit);

            double slope = 0.0;
            double area = 0.0;

            double next_query_time = xx[0];
            double final_time = xx[xx.Length - 1];

            double current_start = frame_starts[0];
            double current_end = frame_ends[0];

            double current_duration = durations[0];

            double current_value = d_data[0];

            int next_frame = 1;

            for (int i = 0; i < xx.Length; i++)
            {
                double next_query_time2 = xx[i];

                double previous_value = current_value;
                double previous_start = current_start;
                double previous_end = current_end;
                double previous_duration = current_duration;

                // Adds every frame that ends at or before the query time, then advances to the
                // next frame. It stops at the last frame, and later queries keep the accumulated
                // area.
                while (current_end <= next_query_time2)
                {
                    // The frame being passed becomes the previous one.
                    previous_value = current_value;
                    previous_start = current_start;
                    previous_end = current_end;
                    previous_duration = current_duration;
                    area += previous_duration*previous_value;
                    if (next_frame >= frameTimes.Length)
                    {
                        // No frame is left to pass or to take a part of.
                        current_start = current_end = double.PositiveInfinity;
                        break;
                    }

                    current_start = frame_starts[next_frame];
                    current_end = frame_ends[next_frame];
                    current_value = d_data[next_frame];
                    current_duration = durations[next_frame];

                    double gap_length = current_start - previous_end;
                    slope = (current_value - previous_value)/(current_end - previous_start + gap_length);

                    if (gap_length != 0)
                    {
                        double gap_value = current_value - slope*(current_end - previous_end);
                        if (current_start > next_query_time2)
                        {
                            integrated[i] = (next_query_time2 - previous_end)*gap_value;
                        }
                        area += gap_length*gap_value;
                    }

                    next_frame++;
                }

                if (next_query_time2 > current_start)
                {
                    double max_frame_value = (next_query_time2 - current_start)
                                             *(previous_value + slope*(current_start + next_query_time2 - 2*previous_start));
                    // The partial contribution inside the current frame is clamped at zero, so a
                    // steep falling slope cannot make the running integral decrease.
                    if (max_frame_value < 0.0)
                    {
                        max_frame_value = 0.0;
                    }

                    integrated[i] = area + max_frame_value;
                }
                else
                {
                    integrated[i] = area;
                }
            }
            // The unit of the result is the data unit times the time unit.
            return new TimeDataSeries(new DataSeries(integrated, data.Unit*integralTimes.Unit), integralTimes);
        }

        /// <summary>
        /// Assumes that the frame data is the mean value inside the frame. Computes the integral at the midpoints of the frames.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static ITimeDataSeries IntegrateFramesToMidtimes(IStartEndTimeSeries t, IDataSeries d)
        {
            return IntegrateFrames(t, d, t.MidTimes);
        }

        /// <summary>
        /// Assumes that the frame data is the mean value inside the frame. Computes the integral at the endpoints of the frames.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="d"></param>
        /// <returns></returns>

        public static ITimeDataSeries IntegrateFramesToEndtimes(IStartEndTimeSeries t, IDataSeries d)
        {
            return IntegrateFrames(t, d, t.EndTimes);
        }

        /// <summary>
        /// Assumes that the frame data is the mean value inside the frame. Computes the integral at the start of the frames.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="d"></param>
        /// <returns></returns>

        public static ITimeDataSeries IntegrateFramesToStarttimes(IStartEndTimeSeries t, IDataSeries d)
        {
            return IntegrateFrames(t, d, t.StartTimes);
        }

        /// <summary>
        /// Trapezoidal running integral over samples. A triangle from (0, 0) to the first sample is
        /// included only when x[0] &gt; 0 and x[0] is at most half of x[1]. For example, x = {1, 3}
        /// and y = {2, 4} give {1, 7}. A single sample gives {0}.
        /// </summary>
        private static IDataSeries Integrate(ISeries sx, Unit u, IDataSeries sy, DataUnit du)
        {
            double[] x = sx.GetValues(u);
            double[] y = sy.GetValues(du);
            double[] integral = new double[y.Length];

            if (integral.Length > 1)
            {
                // first value
                if (x[0] > 0 && 2*x[0] <= x[1])
                {
                    integral[0] = 0.5*x[0]*y[0];
                }
                else
                {
                    integral[0] = 0;
                }

                for (int i = 1; i < x.Length; i++)
                {
                    integral[i] = integral[i - 1] + 0.5*(y[i] + y[i - 1])*(x[i] - x[i - 1]);
                }
            }

            return new DataSeries(integral, (Unit) du*u);
        }

        public static IDataSeries Integrate(ISeries sx, IDataSeries sy)
        {
            return Integrate(sx, sx.Unit, sy, sy.Unit);
        }

        public static IPlot Integrate(IPlot s)
        {
            return Integrate(s, s.Values.Unit);
        }

        public static IPlot Integrate(IPlot s, DataUnit u)
        {
            IDataSeries integral = Integrate(s.ReferenceValues, s.ReferenceValues.Unit, s.Values, u);
            return new Plot(integral, s.ReferenceValues);
        }

        public static ITimeDataSeries Integrate(ITimeDataSeries s)
        {
            return Integrate(s, s.Times.Unit);
        }

        public static ITimeDataSeries Integrate(ITimeDataSeries s, TimeUnit u)
        {
            IDataSeries integral = Integrate(s.Times, u, s.Values, s.Values.Unit);
            return new TimeDataSeries(integral, s.Times);
        }

        public static ITimeDataSeries Integrate(ITimeDataSeries s, DataUnit du, TimeUnit tu)
        {
            IDataSeries integral = Integrate(s.Times, tu, s.Values, du);
            return new TimeDataSeries(integral, s.Times);
        }

        private static bool IsAscending(double[] a)
        {
            for (int i = 1; i < a.Length; i++)
            {
                if (a[i - 1] > a[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Trapezoidal running integral with input checks. x must be non-decreasing, and equal
        /// neighbours add nothing. The first-value test differs from the private overload: here the
        /// triangle is added when x[0] ≤ x[1] − x[0], or when there is only one sample.
        /// </summary>
        public static double[] Integrate(double[] x, double[] y)
        {
            if (x == null || y == null)
            {
                throw new JALTETORException("Null values not accepted.");
            }

            if (x.Length != y.Length)
            {
                throw new JALTETORException("The length of input arrays are not same.");
            }

            if (!IsAscending(x))
            {
                throw new JALTETORException("The tacs is not ascending");
            }

            double[] yInt = new double[x.Length];
            double x1 = x[0];
            double x2 = x.Length > 1 ? x[1] : 0;

            if (x.Length == 1 || x1 <= x2 - x1)
            {
                yInt[0] = 0.5*y[0]*x1;
            }
            else
            {
                yInt[0] = 0;
            }

            for (int i = 1; i < x.Length; i++)
            {
                yInt[i] = yInt[i - 1] + 0.5*(y[i] + y[i - 1])*(x[i] - x[i - 1]);
            }

            return yInt;
        }


        /// <summary>
        /// 
        ///  Integrates the values of tacs to given times xInt. Frame durations are assumed
        /// to be (endtimes-start_times). Very classical example can be found from a 1976 article by
        /// Huang, Phelps et al. On the assumption of non-negligible physiological uptake of 18F-FDG
        /// there (before eqn 6), they assume that one should consider time within the time unit or time frame.
        /// In these PET times, the frames should be integrated from inside to outside, 
        /// IF the signal can change significantly at the PET-freme scale.
        /// This idea can be easiliy seen by imagining a physiological uptake of a tracer just beging at the frame start.
        /// Thus, the initial "negative" contribution can amount to almost -infinity.
        ///  In this method the integral for each x is computed by using the assumption that the value
        /// of input tacs integrand  is constant inside the measurement frame (planar image) which ends at
		/// the time value x in question. The first value is assumed to be zero if frame 2*x < x1.
        /// </summary>
        /// <param name="x1">Start times of the object frames. Size of x1 and y must be the same.</param>
        /// <param name="x2">Stop times of the object frames.</param>
        /// <param name="y">Values of original tacs at the original time points. Undefined array or null permitted. </param>
        /// <param name="integral1st">the first integral</param>
        /// <param name="integral2nd">the second integral (can be null)</param>
        public static void IntegrateToFrameEndTimes(double[] x1, double[] x2, double[] y, out double[] integral1st,
                                                    out double[] integral2nd)
        {
            // The outputs are sized from y and always allocated, so the size checks below compare
            // y against x1.
            integral1st = new double[y.Length];
            integral2nd = new double[y.Length];

            if (x1.Length != x2.Length)
            {
                throw new JALTETORException( "Input arrays have not the same length.");
            }

            if (integral1st != null && x1.Length != integral1st.Length)
            {
                throw new JALTETORException("Output array is wrong sized.");
            }

            if (integral2nd != null && x1.Length != integral2nd.Length)
            {
                throw new JALTETORException( "Output array is wrong sized.");
            }

            if (x1.Length < 1 || x1[0] < 0)
            {
                throw new JALTETORException("No negative x values allowed.");
            }

            for (int i = 0; i < x1.Length; i++)
            {
                if (x2[i] < x1[i])
                {
                    throw new JALTETORException("the tacs is not increasing in time.");
                }
            }

            // Frame starts must be strictly increasing.
            for (int i = 1; i < x1.Length; i++)
            {
                if (x1[i] <= x1[i - 1])
                {
                    throw new JALTETORException("The tacs is too much overlapping");
                }
            }

            if (integral1st == null)
            {
                integral1st = new double[x1.Length];
            }

            // The first frame contributes duration × value, so y[0] acts as the frame mean.
            integral1st[0] = (x2[0] - x1[0])*y[0];

            double xm;
            double v;

            // When the first frame starts within one frame length of 0, a line is assumed from (0,
            // 0) to the first frame midpoint, and its area up to x1[0] is added. For example, x1 =
            // 1, x2 = 3 and y = 4 give xm = 2 and v = 1, so the first integral is 9.
            if (x1[0] > 0 && x1[0] <= x2[0] - x1[0])
            {
                xm = (x1[0] + x2[0])/2;
                v = x1[0]*(y[0]/xm)*x1[0]/2;
                integral1st[0] += v;
            }

            for (int i = 1; i < x1.Length; i++)
            {
                v = (x2[i] - x1[i])*y[i];

                integral1st[i] = integral1st[i - 1] + v;

                // A gap between frames is filled with the line through the two frame midpoints,
                // evaluated at the middle of the gap.
                if (x1[i] != x2[i - 1])
                {
                    xm = (x1[i] + x2[i - 1])/2;
                    v = (x1[i] - x2[i - 1])*(y[i] - (y[i] - y[i - 1])*(x2[i] + x1[i] - 2*xm)/(x2[i] + x1[i] - x2[i - 1] - x1[i - 1]));
                    integral1st[i] += v;
                }
            }

            if (integral2nd != null)
            {
                // Second integral: a triangle from 0 to the first frame end, then trapezoids of
                // the first integral between frame ends.
                integral2nd[0] = x2[0]*integral1st[0]/2;
                for (int i = 1; i < x1.Length; i++)
                {
                    integral2nd[i] = integral2nd[i - 1] + (x2[i] - x2[i - 1])*(integral1st[i - 1] + integral1st[i])/2;
                }
            }
        }

        /// <summary>
        /// 
        /// Assumes that the measurements were taken just at the middle of the frame. 
        /// First computes a map of the instant rates from time 0 to each
        /// interval end points. Uses the computed rates to integrate between the frame
        /// endpoints. Distace to each frame boundary is assumed to be half of the
        /// frame duration. The first time interval is determined in 
        /// ad hod manner if frame time interval [0,m] meets 1*m < m. In this case, zero rate
        /// is used in the integration. Otherwise the rate at the start is set to zero.
        ///
        /// If all integration start times are zero and 'you know what you are doing', 
        /// this method is fast to implement and easy to use. Characteristics with 
        /// reference regions, 'fixed time delay after injection' types of presenations
        /// can be easily handled. It is much simpler, robust and maintenance free way 
        /// to compute required integrals than the IntegrateFramesToMidtimes-based methods. 
        /// </summary>
        /// <param name="start">start points of time intervals</param>
        /// <param name="end">end points of time intervals</param>
        /// <param name="y"></param>
        /// <param name="ie"></param>
        /// <param name="iie"></param>
        public static void IntegrateToFrameMidTimes(double[] start, double[] end, double[] y, out double[] ie,
                                                    out double[] iie)
        {
            // The outputs are always allocated here, so ie and iie are never null below.
            ie = new double[y.Length];
            iie = new double[y.Length];


            if (start.Length < 1 || end.Length < 1)
            {
                throw new JALTETORException("1");
            }


            if (ie == null || iie == null)
            {
                throw new JALTETORException("output must've been allocated");
            }

            double prevmidpoint_x = 0.0;
            double prevmidpoint_time = 0.0;

            double prev_value = 0.0;

            // x1_int1st is the first integral at the current frame midpoint; x1_integral is the
            // first integral up to the current frame end. Both are needed because consecutive
            // midpoints straddle a frame end.
            double x1_int1st = 0.0;
            double x1_integral = 0.0;

            double x2_int2nd = 0.0;
            double integral = 0.0;

            for (int i = 0; i < start.Length; i++)
            {
                // Frame duration...
                double duration = end[i] - start[i];
                // ... and check that it is non-negative.
                if (duration < 0)
                {
                    throw new JALTETORException("the frame length was negative." );
                } // end if

                // Compute current x value and its distance from the previous one. This is done so that the points where
                // the values are needed are placed to the middle of the frames, not to the end or start. TPCcalc-program
                // did not care this.
                double cx = .5*(start[i] + end[i]);
                double diff1st = cx - prevmidpoint_time;

                // ... and check that x values are arranged in ascending order.
                if (prevmidpoint_time > 0 && diff1st <= 0)
                {
                    throw new JALTETORException("Frames must be in ascending order.");
                } // end if

                // Extra- or interpolation is appropriate only if x is non-negative: extrapolation to the past is wrong.
                // First, start from the sanity check...
                if (cx < 0)
                {
                    // ... and if we are in such a situation, just set the output values to zero.
                    if (ie != null)
                    {
                        ie[i] = x1_int1st;
                    }

                    if (iie != null)
                    {
                        iie[i] = x2_int2nd;
                    }
                }
                else
                {
                    // Compute the slope in the intervals.
                    double instantaneous_rate = (y[i] - prev_value)/diff1st;

                    // But set it to zero in the first interval if it means a negative derivative.
                    if (i == 0 && start[0] > end[0] - start[0])
                    {
                        // When the first frame starts later than its own length, the line from the
                        // origin is dropped and integration starts at start[0].
                        prevmidpoint_time = prevmidpoint_x = start[0];
                    }

                    // Compute first integral from the assumption that everything inside the frame has the same value,
                    // extrapolation to start[i] and extrapolation to end[i].
                    double add1 = (start[i] - prevmidpoint_x)*
                                  (prev_value + instantaneous_rate*((prevmidpoint_x + start[i])/2 - prevmidpoint_time));
                    // The first half of the frame uses the line through the previous and current
                    // midpoints rather than the flat value, so the midpoint integral follows the
                    // slope.
                    double add2 = (cx - start[i])*(prev_value + instantaneous_rate*((start[i] + cx)/2 - prevmidpoint_time));

                    // The value at this midpoint is the end-of-previous-frame total plus the gap
                    // and the first half-frame.
                    x1_int1st = x1_integral + add1 + add2;
                    // The frame-end total uses the full frame at its mean value, so it differs
                    // from the midpoint value by more than a half-frame.
                    x1_integral += add1 + duration*y[i];
                    // Compute 2nd integral by assuming that the 1st integral is a linear interpolation in time.
                    x2_int2nd += diff1st*(x1_int1st + integral)*0.5;

                    // Save the 1st integral.
                    if (ie != null)
                    {
                        ie[i] = x1_int1st;
                    }

                    // Save and continue with the 2nd integral.
                    if (iie != null)
                    {
                        iie[i] = x2_int2nd;
                    }

                    // Values used at the start of the next ponint. We must not change x-values (e.g. prevmidpoint_time here) yet
                    // as they are used in the computation above.
                    prevmidpoint_time = cx;
                    prevmidpoint_x = end[i];
                    prev_value = y[i];
                    integral = x1_int1st;
                }
                // end else
            } // end for i
        }

        private static double Newton(double a, double b, double h)
        {
            // Trapezoid area of one step of width h between values a and b.
            return h*(a + b)/2.0;
        }

        private static double Simpson(double a, double b, double c, double h)
        {
            // Simpson's rule over two steps of width h, with b at the middle point.
            return h*(a + 4.0*b + c)/3.0;
        }

        /// <summary>
        /// the 'w' constant is 2.pi/n where n is the input size.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private static Complex FourierConstant(int n)
        {
            // Unit complex number at angle 2π/n. When n = 0 the angle is infinite and the parts
            // are NaN.
            return Complex.CreateFromPolar(2*Math.PI/n);
        }

        public static Complex[] SlowFourierTransform(double[] h)
        {
            return
                SlowFourierTransform(
                    Array.ConvertAll<double, Complex>(h,
                                                      delegate(double d) { return (Complex) d; }));
        }


        public static Complex[] SlowFourierTransform(Complex[] h)
        {
            Complex w = FourierConstant(h.Length);
            return BasicFourierTransform(h, w, 1);
        }

        public static Complex[] SlowInverseFourierTransform(Complex[] h)
        {
            Complex w = FourierConstant(h.Length);

            // The inverse uses the complex conjugate of w.
            return BasicFourierTransform(h, new Complex(w.Real, -w.Imag), 1.0/h.Length);
        }

        /// <summary>
        /// Direct O(n²) transform: output[i] = f · Σ h[j]·w^(i·j). inc holds w^i and pow steps
        /// through its powers.
        /// </summary>
        private static Complex[] BasicFourierTransform(Complex[] h, Complex w, double f)
        {
            int n = h.Length;
            Complex[] output = new Complex[n];
            // The first row uses w^0 = 1, so output[0] is f times the plain sum of h.
            Complex inc = 1.0;
            for (int i = 0; i < n; i++)
            {
                Complex pow = 1.0;
                Complex sum = 0;
                for (int j = 0; j < n; j++)
                {
                    sum = sum + pow*h[j];
                    pow *= inc;
                }
                output[i] = sum*f;
                inc *= w;
            }

            return output;
        }

        #region Nested type: Complex

        /// <summary>
        /// Uncredited straightforward representation of complex numbers useful in fourier transforms.
        /// </summary>
        public struct Complex : IFormattable
        {
            public double Real;
            public double Imag;

            public Complex(double r, double i)
            {
                Real = r;
                Imag = i;
            }

            public Complex(double r) : this(r, 0.0)
            {
            }

            public static Complex CreateFromPolar(double radius, double phase)
            {
                return CreateFromPolar(phase)*radius;
            }

            public static Complex CreateFromPolar(double phase)
            {
                return new Complex(Math.Cos(phase), Math.Sin(phase));
            }

            /// <summary>
            /// Lets double constants such as 1.0 and 0 be used wherever a Complex is expected, as
            /// in BasicFourierTransform.
            /// </summary>
            public static implicit operator Complex(double d)
            {
                return new Complex(d);
            }

            public static Complex operator *(Complex a, Complex b)
            {
                return new Complex(
                    a.Real*b.Real - a.Imag*b.Imag,
                    a.Real*b.Imag + a.Imag*b.Real);
            }

            public static Complex operator *(double a, Complex b)
            {
                return new Complex(a*b.Real, a*b.Imag);
            }

            public static Complex operator *(Complex a, double b)
            {
                return b*a;
            }

            public static Complex operator +(Complex a, Complex b)
            {
                return new Complex(a.Real + b.Real, a.Imag + b.Imag);
            }

            public static Complex operator -(Complex a)
            {
                return new Complex(-a.Real, -a.Imag);
            }

            public override string ToString()
            {
                // Invariant culture keeps the decimal point fixed, and the ';' separator does not
                // clash with a decimal comma when a culture is passed in.
                return ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            }

            public string ToString(string format, IFormatProvider formatProvider)
            {
                return "(" + Real.ToString(format, formatProvider) + ";" +
                       Imag.ToString(format, formatProvider) + ")";
            }
        }

        #endregion
    }
}
