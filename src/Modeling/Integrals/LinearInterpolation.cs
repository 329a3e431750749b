using ValleVik.Common;

namespace ValleVik.Modeling.Integrals
{
    /// <summary>
    /// Piecewise-linear resampling of sampled curves, with first and second running integrals
    /// computed under different assumptions about the curve before its first sample and inside
    /// frames.
    /// </summary>
    public class LinearInterpolation
    {
        /// <summary>
        /// Chooses how the instance Interpolate fills points outside the sampled range.
        /// </summary>
        public enum ExternalValueHandlingMethod
        {
            ZERO_VALUES,
            EXTRAPOLATION,
            PATLAK
        }

        /// <summary>
        /// Evaluates the polyline through (data_x, data_y) at each x. Both arrays are taken as
        /// ascending and data_x needs at least two points, because k holds one slope per segment.
        /// </summary>
        public double[] Interpolate(double[] x, double[] data_x, double[] data_y, 
            ExternalValueHandlingMethod m)
        { 
            double[] new_x = new double[x.Length];
            double[] k = new double[data_x.Length - 1];

            for (int i = 0; i < data_x.Length - 1; i++)
            { 
                double x1 = data_x[i];
                double y1 = data_y[i];
                double x2 = data_x[i+1];
                double y2 = data_y[i+1];
                
                // Two equal consecutive data_x values give an infinite or NaN slope, and it
                // spreads to every point on that segment.
                k[i] = (y2-y1)/(x2-x1);
            }

            switch(m)
            { 
                case ExternalValueHandlingMethod.EXTRAPOLATION:

                    int j = 0;
                    int l = 0;

                    // Points at or before the first sample take the first segment's line, extended
                    // backwards from (data_x[0], data_y[0]).
                    while(j < x.Length && x[j] <= data_x[l])
                    {
                        new_x[j] = k[l]*(x[j]-data_x[l])+data_y[l]; 
                        j++;
                    }
                    l++;
                    
                    // This loop stops one point short of the end of x. The trailing loop fills the
                    // rest, moving l on to the segment that brackets each point.
                    while(j < x.Length - 1 && l < data_x.Length)
                    {
                        if(x[j] <= data_x[l])
                        { 
                            // k[l-1] anchored at data_x[l] is the segment that ends at sample l,
                            // so x[j] lies between data_x[l-1] and data_x[l].
                            new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                            j++;
                            continue;
                        }

                        // Moves l forward to the first sample that is not before x[j], or to the last
                        // sample, so the segment below brackets x[j] or extends the last segment.
                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;

                        new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }

                    // Trailing points use the segment that brackets them; past the final sample the
                    // last segment's line extends the curve linearly.
                    while(j < x.Length)                
                    {
                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;
                        new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }                    
                    break;

                // Same walk as EXTRAPOLATION, but points before the first sample and past the last
                // sample are set to 0.
                case ExternalValueHandlingMethod.ZERO_VALUES:
                    
                    j = 0;
                    l = 0;

                    while(j < x.Length && x[j] <= data_x[l])
                    {
                        new_x[j] = 0.0;
                        j++;
                    }
                    l++;

                    while(j < x.Length - 1 && l < data_x.Length)
                    {
                        if(x[j] <= data_x[l])
                        { 
                            new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                            j++;
                            continue;
                        }

                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;

                        new_x[j] = x[j] > data_x[data_x.Length - 1] ? 0.0 : k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }

                    while(j < x.Length)                
                    {
                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;
                        new_x[j] = x[j] > data_x[data_x.Length - 1] ? 0.0 : k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }                    
                    break;

                // Leading zeros are written only when the gap from x[0] to the first sample is
                // longer than the first sampling interval. For example, data_x = {10, 12} and x[0]
                // = 0 give 2 < 10, so the points up to 10 become 0. Otherwise the leading points
                // go through the main loop with l = 1, which extends segment 0 backwards.
                case ExternalValueHandlingMethod.PATLAK:
                    
                    j = 0;
                    l = 0;
                

                    // The first frame is of odd duration, this can be models with a single fit parameter.
                    if (data_x[1] - data_x[0] < data_x[0] - x[0])
                    {
                        while (j < x.Length && x[j] <= data_x[l])
                        {
                            new_x[j] = 0.0;
                            j++;
                        }
                    }
                    
                    // l starts at 1 in every case, so k[l-1] below never indexes before the first
                    // segment.
                    l++;
                    
                    while(j < x.Length - 1 && l < data_x.Length)
                    {
                        if(x[j] <= data_x[l])
                        { 
                            new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                            j++;
                            continue;
                        }

                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;

                        new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }

                    while(j < x.Length)                
                    {
                        while(l < data_x.Length - 1 && x[j] > data_x[l])
                            l++;
                        new_x[j] = k[l-1]*(x[j]-data_x[l])+data_y[l];
                        j++;
                    }                    
                    break;
                
                
            }

            return new_x;
        }


        /// <summary>
        /// Interpolates the data to new time points.
        /// </summary>
        /// <param name="x">original time points</param>
        /// <param name="y">original data points</param>
        /// <param name="newx">new time points</param>
        /// <param name="newy">the new datapoints [can be null]</param>
        /// <param name="int1st">first integral</param>
        /// <param name="int2nd">second integral</param>
        public static void
            Interpolate(double[] x, double[] y, double[] newx, out double[] newy, out double[] int1st, out double[] int2nd)
        {
            // The outputs are allocated here, so none of them is null below and every output array
            // is filled.
            newy = new double[newx.Length];
            int1st = new double[newx.Length];
            int2nd = new double[newx.Length];

            if (newx.Length != newy.Length)
            {
                throw new JALTETORException("the x and y input tacs sizes don't match.");
            }
            if (x.Length != y.Length)
            {
                throw new JALTETORException("the x and y input tacs sizes don't match.");
            }

            if (newy == null && int1st == null && int2nd == null)
            {
                throw new JALTETORException("The output tacs must've been allocated.");
            }

            int i;
            for (i = 0; i < newx.Length; i++)
            {
                // Points that lie both before the first sample and below zero get zero value and
                // zero integrals. newx is scanned only while this holds, which assumes newx is
                // ascending.
                if (newx[i] < x[0] && newx[i] < 0)
                {
                    double tmp_newy, tmp_int1st, tmp_int2nd;
                    tmp_newy = tmp_int1st = tmp_int2nd = 0;

                    if (newy != null)
                    {
                        newy[i] = tmp_newy;
                    }

                    if (int1st != null)
                    {
                        int1st[i] = tmp_int1st;
                    }

                    if (int2nd != null)
                    {
                        int2nd[i] = tmp_int2nd;
                    }

                    continue;
                }

                break;
            }

            // Points from 0 up to x[0] are filled either with zeros or with a ramp from the
            // origin, depending on the first sample.
            if (i < newx.Length && newx[i] >= 0)
            {
                for (; i < newx.Length; i++)
                {
                    if (newx[i] > x[0])
                    {
                        break;
                    }

                    // When the first sample is at time 0, or lies farther from 0 than from the
                    // next sample, nothing is assumed before it. Values are zero except y[0]
                    // exactly at x[0].
                    if (x[0] == 0 || (x.Length > 1 && x[0] > x[1] - x[0]))
                    {

                        double tmp_newy, tmp_int1st, tmp_int2nd;
                        tmp_newy = tmp_int1st = tmp_int2nd = 0;

                        if (newx[i] == x[0])
                        {
                            tmp_newy = y[0];
                        }

                        if (newy != null)
                        {
                            newy[i] = tmp_newy;
                        }

                        if (int1st != null)
                        {
                            int1st[i] = tmp_int1st;
                        }

                        if (int2nd != null)
                        {
                            int2nd[i] = tmp_int2nd;
                        }

                        continue;
                    }

                    double tmpy, tmpint1st, tmpint2nd;

                    // Otherwise the curve is taken to rise linearly from (0, 0) to (x[0], y[0]).
                    // For example, x[0] = 2, y[0] = 4 and newx = 1 give y = 2, a first integral of
                    // 1 and a second integral of 0.5.
                    tmpy = newx[i]*y[0]/x[0];
                    tmpint1st = 0.5*tmpy*newx[i];
                    tmpint2nd = 0.5*tmpint1st*newx[i];

                    if (newy != null)
                    {
                        newy[i] = tmpy;
                    }

                    if (int1st != null)
                    {
                        int1st[i] = tmpint1st;
                    }

                    if (int2nd != null)
                    {
                        int2nd[i] = tmpint2nd;
                    }
                }
            }
            if (i == newx.Length)
            {
                return;
            }

            // A point below x[0] that follows non-negative points means newx is not ascending.
            if (newx[i] < x[0])
            {
                throw new JALTETORException("3");
            }

            double y1, y2;
            double yInt1st, yInt2nd;
            double yprev, yInt1stprev, yInt2ndprev;   // previous values
            yInt1st = yInt2nd = 0;

            int j;
            y1 = y[0];

            // Sets the first integral accumulated at x[0]. It is zero when no ramp is assumed, and
            // otherwise the ramp's triangle 0.5*x[0]*y[0]: x[0] = 2, y[0] = 4 give 4. This test
            // must match the one at the ramp branch above, or the integrals jump at x[0]. With a
            // single sample, the ramp is assumed when x[0] > 0.
            if (x[0] <= 0 || (x.Length > 1 && x[0] > x[1] - x[0]))
            {
                yprev = 0;
                yInt1stprev = 0;
                yInt2ndprev = 0;
            }
            else
            {
                yprev = yInt1stprev = yInt1st = 0.5*x[0]*y1;
                yInt2ndprev = 0.5*x[0]*yInt1st;
            }

            // Walks the sample intervals once. Each new point falls in interval j-1..j because
            // newx is ascending.
            for (j = 1; j < x.Length && i < newx.Length; j++)
            {
                while (i < newx.Length)
                {
                    if (newx[i] > x[j])
                    {
                        break;
                    }

                    // Linear value between samples j-1 and j.
                    y2 = (y[j]-y[j-1])/(x[j]-x[j-1])*(newx[i]-x[j-1])+y[j-1];

                    if (newy != null)
                    {
                        newy[i] = y2;
                    }

                    // Trapezoid from x[j-1] to the point, added to the integral accumulated at
                    // x[j-1].
                    yInt1st = yInt1stprev + 0.5*(y2 + y[j-1])*(newx[i] - x[j-1]);

                    if (int1st != null)
                    {
                        int1st[i] = yInt1st;
                    }

                    if (int2nd != null)
                    {
                        // Trapezoid of the first integral over the same span gives the second
                        // integral.
                        yInt2nd = yInt2ndprev + 0.5*(yInt1st + yInt1stprev)*(newx[i] - x[j-1]);
                        int2nd[i] = yInt2nd;
                    }
                    i++;
                }

                // average two values
                yInt1stprev += 0.5*(y[j] + y[j-1])*(x[j] - x[j-1]);
                // yprev still holds the first integral at x[j-1], so this adds the trapezoid of
                // the first integral over the whole interval before yprev is moved to x[j].
                yInt2ndprev += 0.5*(yInt1stprev + yprev)*(x[j] - x[j-1]);
                yprev = yInt1stprev;
            }

            if (i == newx.Length)
            {
                return;
            }

            // Past the last sample the curve is held at y[^1]. The first integral grows linearly
            // from x[j-1], and j equals x.Length here, so x[j-1] is the last sample.
            while (i < newx.Length)
            {
                y2 = y[y.Length - 1];

                if (newy != null)
                {
                    newy[i] = y2;
                }

                yInt1st = yInt1stprev + y2*(newx[i] - x[j - 1]);

                if (int1st != null)
                {
                    int1st[i] = yInt1st;
                }

                if (int2nd != null)
                {
                    yInt2nd = yInt2ndprev + 0.5*(yInt1st + yInt1stprev)*(newx[i] - x[j - 1]);
                    int2nd[i] = yInt2nd;
                }

                i++;
            }
        }

        /// <summary>
        /// Interpolates the values of tacs 'y' to given new times corresponding to measurement (PET) frame end times. Frame durations are assumed
        /// to be x2[i]-x1[i]. Class 'tacs' timeunits must be 'min'. If external_value_handling_method == ZERO_VALUES then out of bounds x2[i] 
        /// are interpolated to zero. If external_value_handling_method == EXTRAPOLATION then they are interpolated using a constant derivative.
        /// Note that derivative for x[0] => x1[0] is defined as zero nevertheless.
        /// </summary>
        /// <param name="x1">Start times of the frames. Must be non-negative.</param>
        /// <param name="x2">End times of the frames. Must be>= x1[i].</param>
        /// <param name="y">Values of original tacs at the orginal time times.</param>
        /// <param name="e">Computed interpolated values can be null</param>
        /// <param name="ie">Computed first integrals at start of the frames. Can be null.</param>
        /// <param name="iie">Compust 2nd integrals at the ends of the frames. Can be null.</param>
        public void InterpolateToFrameEndTimes(double[] x1, double[] x2, double[] y, double[] e, double[] ie, double[] iie)
        { 
            // At least one output array must be given; the others are skipped when null.
            if (e == null && ie == null && iie == null)
            {
                throw new JALTETORException("The output must've been allocated");
            }

            // x2, y and any non-null outputs must be at least as long as x1.
            int n = x1.Length;
            // The mid0 values describe the previous frame: its midpoint time, its end time (mid0x)
            // and its value. Before the first frame they are all 0, that is, a line from the
            // origin.
            double mid0y = 0;
            double mid0x = 0, mid0time = 0;
            double slope = 0, duration = 0, diff = 0;
            double yint1st = 0, yint2nd = 0, yint1stprev = 0;
            double yprev = 0;

            //    ... loop over all points ...
            for (int i = 0; i < n; i++)
            { 
                // Frame duration...
                duration = x2[i] - x1[i];

                // ... and check that it is non-negative.
                if (duration < 0)
                {
                    throw new JALTETORException("5");
                } // end if

                // Compute current x value and its distance from the previous one. This is done so that the points where
                // the values are needed are placed to the middle of the frames, not to the end or start. TPCcalc-program
                // did not care this.
                double cx = .5 * (x1[i] + x2[i]);
                // Midpoint spacing divides the slope, so frames must have strictly ascending
                // midpoints.
                diff = cx - mid0time;

                // ...and check that x values are arranged in ascending order.
                if (mid0time > 0 && diff <= 0)
                {
                    throw new JALTETORException("6");
                } // end if

                // Extra- or interpolation is appropriate only if x is non-negative: extrapolation to the past is wrong.
                // First, start from the sanity check...
                if (cx < 0)
                {
                    // ... and if we are in such a situation, just set the output values to zero.
                    if (e != null)
                    {
                        // Frames with a negative midpoint copy the running values, which are zero
                        // until a non-negative frame has been processed.
                        e[i] = yprev;
                    }

                    if (ie != null)
                    {
                        ie[i] = yint1st;
                    }

                    if (iie != null)
                    {
                        iie[i] = yint2nd;
                    }
                }
                else
                {
                    // Compute the slope in the intervals.
                    slope = (y[i] - mid0y)/diff;

                    // But set it to zero in the first interval if it means a negative derivative.
                    if (i == 0 && x1[0] > x2[0] - x1[0])
                    {
                        // When the first frame starts later than its own length, the line from the
                        // origin is dropped. The integral then starts at x1[0], and nothing before
                        // the first frame is counted.
                        mid0time = mid0x = x1[0];
                    } // end if

                    // Compute first integral from the assumption that everything inside the frame has the same value,
                    // extrapolation to x1[i] and extrapolation to x2[i].
                    yint1st += (x1[i] - mid0x)*(mid0y + slope*((mid0x + x1[i])/2 - mid0time));
                    // The frame itself contributes its value times its duration, so y[i] acts as
                    // the frame mean.
                    yint1st += duration*y[i];
                    // Compute 2nd integral by assuming that the 1st integral is a linear interpolation in time.
                    yint2nd += (x2[i] - mid0x)*(yint1st + yint1stprev)*0.5;

                    // Compute interpolated values.
                    if (e != null && i > 0)
                    {
                        // e lags one frame: the line through the previous and current midpoints is
                        // evaluated at the previous frame end and stored in e[i-1].
                        yprev = mid0y + slope*(mid0x - mid0time);
                        e[i - 1] = yprev;
                    }

                    // Save the 1st integral.
                    if (ie != null)
                    {
                        ie[i] = yint1st;
                    }

                    // Save and continue with the 2nd integral.
                    if (iie != null)
                    {
                        iie[i] = yint2nd;
                    }

                    // Values used at the start of the next ponint. We must not change x-values (e.g. mid0time here) yet
                    // as they are used in the computation of e[i].
                    mid0time = cx;
                    mid0x = x2[i];
                    mid0y = y[i];
                    yint1stprev = yint1st;
                } // end else
            } // end for i

            if (e != null)
            {
                // The last frame end has no following frame, so it reuses the slope of the last
                // interval.
                yprev = mid0y + slope*(mid0x - mid0time);
                e[n - 1] = yprev;
            } // end if

        } // end function InterpolateToFrameEndTimes

        #region static interpolation

        /// <summary>
        /// Gives the frame mean of the interpolated curve and the integrals at frame midpoints for
        /// each frame. Intended for frame lists that overlap the range of x.
        /// </summary>
        public static void
            InterpolateToPETFrames(double[] x, double[] y, double[] pet_frame_start, double[] pet_frame_end, out double[] interpolated_y, out double[] integral1st, out double[] integral2nd)
        {
            interpolated_y = new double[pet_frame_start.Length];
            integral1st = new double[pet_frame_start.Length];
            integral2nd = new double[pet_frame_start.Length];

            int n_negative_length_frames = 0, n_non_positive_length_frames = 0;

            if ((x.Length < 1) || (pet_frame_start.Length < 1))
            {
                throw new JALTETORException("Frame length was <= 1");
            }

            // The frames must overlap the span of x at least partly.
            if ((pet_frame_end[pet_frame_start.Length - 1] <= x[0]) || (pet_frame_start[0] >= x[x.Length - 1]))
            {
                throw new JALTETORException("PET tacs are totally outside the original input tacs");
            }

            for (int i = 0; i < pet_frame_start.Length; i++)
            {
                double duration = pet_frame_end[i] - pet_frame_start[i];
                if (duration < 0)
                {
                    throw new JALTETORException("Frame length was negative");
                }
                if (duration == 0)
                {
                    n_non_positive_length_frames++;
                }

                // Counts frames that start before the previous frame ends.
                if (i > 0 && pet_frame_end[i - 1] > pet_frame_start[i])
                {
                    n_negative_length_frames++;
                }
            }

            // With overlapping or zero-length frames, or three frames or fewer, each frame is
            // handled on its own with three points: start, midpoint and end.
            if (n_negative_length_frames > 0 || n_non_positive_length_frames > 0 || pet_frame_start.Length <= 3)
            {
                double[] tmp3 = new double[3];
                double[] out1 = new double[3], out2 = new double[3], out3 = new double[3];

                for (int i = 0; i < pet_frame_start.Length; i++)
                {
                    tmp3[0] = pet_frame_start[i];
                    tmp3[2] = pet_frame_end[i];
                    tmp3[1] = 0.5*(tmp3[0] + tmp3[2]);

                    double duration = tmp3[2] - tmp3[0];
                    if (duration < 0)
                    {
                        throw new JALTETORException("Frame length was negative");
                    }

                    if (duration == 0)
                    {
                        // A zero-length frame has all three points equal, so the value and
                        // integrals at that time are used directly.
                        Interpolate(x, y, tmp3, out out1, out out2, out out3);
                        interpolated_y[i] = out1[0];
                        integral1st[i] = out2[0];
                        integral2nd[i] = out3[0];
                    }
                    else
                    {
                        Interpolate(x, y, tmp3, out out1, out out2, out out3);
                        integral1st[i] = out2[1];
                        integral2nd[i] = out3[1];
                        // Frame mean is the growth of the first integral across the frame divided
                        // by its duration. For example, integrals of 10 at the start and 16 at the
                        // end over 3 time units give 2.
                        interpolated_y[i] = (out2[2] - out2[0])/(duration);
                    }
                }
                return;
            }

            double[] out_1, out_2;
            double[] out_2nd = integral2nd;
            // Despite its name, out_2nd receives the first integral at frame starts here.
            Interpolate(x, y, pet_frame_start, out out_1, out out_2nd, out out_2);
            // interpolated_y temporarily holds the first integral at frame ends; the loop below
            // turns it into frame means.
            Interpolate(x, y, pet_frame_end, out out_1, out interpolated_y, out out_2);

            for (int i = 0; i < pet_frame_start.Length; i++)
            {
                interpolated_y[i] = (interpolated_y[i] - out_2nd[i])/(pet_frame_end[i] - pet_frame_start[i]);
            }

            for (int i = 0; i < pet_frame_start.Length; i++)
            {
                // Moves the caller's pet_frame_start array in place to the frame midpoints, so the
                // integrals are taken there.
                pet_frame_start[i] += .5*(pet_frame_end[i] - pet_frame_start[i]);
            } // end for i

            Interpolate(x, y, pet_frame_start, out out_1, out integral1st, out integral2nd);

            for (int i = 0; i < pet_frame_start.Length; i++)
            {
                pet_frame_start[i] -= (pet_frame_end[i] - pet_frame_start[i]); // Have to restore the original values.
            } // end for i
        }

        #endregion
    }
}
