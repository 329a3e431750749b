using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{

    /// <summary>
    /// Implements the Least Squares fit algorithm for equal weights and for per-point weights.
    /// </summary>
    public static class LinearLeastSquares
    {

        /// <summary>
        /// Weighted (not perpendicular) least squares line fit with errors in both x and y.
        /// Weights and slope are iterated until the slope converges.
        /// </summary>
        /// <param name="x">x values</param>
        /// <param name="y">y values</param>
        /// <param name="wx">weights of x values</param>
        /// <param name="wy">weights of y values</param>
        /// <param name="tol">convergence tolerance of the slope</param>
        /// <param name="out_w">combined weight of each point</param>
        /// <param name="ic">intercept</param>
        /// <param name="slope">slope</param>
        /// <param name="nwss">square root of weighted sum of squares divided by sum of weights</param>
        /// <param name="sic">standard deviation of intercept</param>
        /// <param name="sslope">standard deviation of slope</param>
        /// <param name="cx">corrected x values</param>
        /// <param name="cy">corrected y values</param>
        public static void Calculate( double[] x, double[] y, double[] wx, double[] wy,
            double tol, out double[] out_w, out double ic, out double slope, out double nwss, out double sic, out double sslope, out double[] cx, out double[] cy)
        {
            // Counts outer refinement passes; capped at 20 so a slope that never settles still
            // ends.
            int iter = 0;
            double meanX = 0.0, meanY = 0.0, sumwx2 = 0.0, sumwxy2 = 0.0, sumw = 0.0, var = 0.0;
            double a = 0.0, b = 0.0, c = 0.0, d = 0.0, e = 0.0, f = 0.0, g = 0.0;
            double sumx = 0, sumy = 0, sumx2 = 0, sumxy = 0, z = 0, m = 0;
            double denom;
            double slope1, root1, root2, chisq1, chisq2, disc;
            int i, num = 0;

            // Outputs are allocated before validation, so the out arrays exist even when an
            // exception is thrown below.
            cx = new double[x.Length];
            cy = new double[x.Length];
            out_w = new double[x.Length];

            if (x.Length < 2)
                throw new JALTETORException("Error: Input-tacs is too short");

            // Tolerance must be positive: the loop stops on |slope - previous| <= tol, and the
            // first pass is forced by starting the previous slope 2*tol away.
            if (tol < 1.0e-100)
                throw new JALTETORException("Error: Tolerance must be > 0");


            // With exactly two points the line passes through both, so residual and parameter
            // errors are all zero.
            if (x.Length == 2)
            {			/* two point line */
                denom = x[1] - x[0];
                // Equal x values give a vertical line; slope and intercept are reported as 0 and
                // both weights as 0.
                if (denom == 0.0)
                {
                    m = slope = 0;
                    out_w[1] = out_w[0] = 0.0;
                    ic = sic = sslope = nwss = m;
                    return;
                }
                /*return slope */
                slope = (y[1] - y[0]) / denom;
                /* return intercept */
                ic = y[0] - slope * x[0];
                m = sslope = 0;
                /*return slope and intercept errors */
                sic = m;
                out_w[0] = out_w[1] = 1.0;
                nwss = 0.0;
                return;
            }

            /* more than 2 points: fit an arbitrary line  y = mx + c
            m = [ N * Sx(x*y) - Sx(x) * Sx(y) ] / [ N * Sx(x^2) - (Sx(x))^2 ]
            c = [ Sx(x^2) * Sx(y) - Sx(x) * Sx(x*y) ] / [ N * Sx(x^2) - (Sx(x))^2 ]
            N = number of x,y pairs        */

            for (i = 0; i < x.Length; i++)
            {			/* sum x, y, x**2, xy */
                sumx += x[i];
                sumy += y[i];
                sumx2 += x[i] * x[i];
                sumxy += x[i] * y[i];
            }

            // N*Sx(x^2) - (Sx(x))^2 is zero only when all x are equal, e.g. x = {2,2,2} gives 3*12
            // - 36 = 0.
            denom = x.Length * sumx2 - sumx * sumx;
            if (denom == 0.0)
            {				/* zero-slope line */
                out_w[0] = out_w[1] = 0.0; nwss = 0.0; sslope = 0.0; sic = 0.0; ic = 0.0; slope = 0.0;
                return;
            }

            /* initialize recursion */
            /* slope = estimate of slope of least squares fit*/
            slope = (x.Length * sumxy - sumx * sumy) / denom;

            /* ic = estimate of intercept of least squares fit*/
            ic = (sumx2 * sumy - sumx * sumxy) / denom;
            // Offsetting the previous slope by 2*tol makes the first while test true, so at least
            // one pass runs.
            slope1 = slope + 2.0 * tol;

            while (Math.Abs(slope - slope1) > tol && iter < 20)
            { /* Iterate for new weights and slope until convergence */
                slope1 = slope;					/* Previous value of slope */

                // var holds slope squared, used both in the weight formula here and in the error
                // denominator later.
                iter++; var = slope * slope;
                /* calc weight for each point */
                num = 0;
                for (i = 0; i < x.Length; i++)
                {
                    if (wx[i] <= 0 || wy[i] <= 0)
                        out_w[i] = 0;
                    else
                    {
                        // Combined weight wx*wy/(m^2*wy + wx); with wx = wy = 1 and slope 1 this
                        // is 0.5. A non-positive x or y weight drops the point.
                        out_w[i] = wx[i] * wy[i] / (var * wy[i] + wx[i]); num++;
                    }
                }
                // Fewer than two usable points cannot define a line, so all results are zeroed.
                if (num < 2)
                {
                    nwss = m = 0.0; sslope = m; sic = m; ic = m; slope = 0.0;
                    return;
                }
                /* Calculate weighted MEAN X and Y of x,y data */
                meanX = meanY = sumw = 0.0;
                for (i = 0; i < x.Length; i++)
                {
                    meanX += out_w[i] * x[i];
                    meanY += out_w[i] * y[i];
                    sumw += out_w[i];
                }
                if (sumw <= 0.0)
                    throw new JALTETORException("All weights are 0");
                meanX /= sumw; meanY /= sumw;
                /* Calculate coefficients of the slope equation */
                c = d = e = 0.0;
                // d, e and c are the coefficients of the quadratic d*m^2 + e*m + c = 0 whose root
                // is the slope.
                for (i = 0; i < x.Length; i++)
                {
                    if (out_w[i] > 0.0)
                    {
                        sumx = x[i] - meanX;
                        sumy = y[i] - meanY;
                        z = out_w[i] * out_w[i];
                        d += z * sumx * sumy / wx[i];
                        e += z * (sumx * sumx / wy[i] - sumy * sumy / wx[i]);
                        c -= z * sumx * sumy / wy[i];
                    }
                }
                // d == 0 leaves the linear equation e*m + c = 0; only when e is 0 too is the
                // line flat, and f is the weighted spread about meanY.
                if (d == 0.0 && e == 0.0)
                {
                    slope = 0.0;			/* zero-slope line */
                    f = 0.0;
                    for (i = 0; i < x.Length; i++)
                    {
                        sumy = y[i] - meanY;
                        f += out_w[i] * sumy * sumy;
                    }
                }
                else if (d == 0.0)
                {
                    // For d exactly 0 the slope is taken from the linear equation e*m + c = 0.
                    slope = -c / e;
                    f = 0.0;
                    for (i = 0; i < x.Length; i++)
                    {
                        sumx = x[i] - meanX;
                        sumy = y[i] - meanY;
                        denom = sumy - slope * sumx;
                        f += out_w[i] * denom * denom;
                    }
                }
                else
                {
                    disc = e * e - 4.0 * d * c;
                    // A negative discriminant is clamped to 0, giving a single repeated root
                    // instead of failing.
                    if (disc > 0.0) disc = Math.Sqrt(disc); else disc = 0.0;	/* 2 posible solutions */
                    root1 = (-e + disc) / (2.0 * d);	/* calc chi**2 for each */
                    root2 = (-e - disc) / (2.0 * d);
                    chisq1 = chisq2 = 0.0;
                    for (i = 0; i < x.Length; i++)
                    {
                        sumx = x[i] - meanX;
                        sumy = y[i] - meanY;
                        denom = sumy - root1 * sumx;
                        chisq1 += out_w[i] * denom * denom;
                        denom = sumy - root2 * sumx;
                        chisq2 += out_w[i] * denom * denom;
                    }
                    /* select soln with min chi**2 */
                    if (chisq1 <= chisq2)
                    {
                        slope = root1; f = chisq1;
                    }
                    else
                    {
                        slope = root2; f = chisq2;
                    }
                }
                // The weighted line always passes through the weighted mean point.
                ic = meanY - slope * meanX;
            }       /* end iter */

            // f and sumw come from the last pass, so this uses the weights of the final slope.
            nwss = Math.Sqrt(f) / sumw;
            for (i = 0; i < x.Length; i++)
            {
                if (out_w[i] > 0.0)
                {
                    // Corrected points move each measured point onto the line, split between x and
                    // y by the inverse of their weights.
                    sumy = out_w[i] * (ic + slope * x[i] - y[i]);
                    cx[i] = x[i] - sumy * slope / wx[i];
                    cy[i] = y[i] + sumy / wy[i];
                }
                else
                {
                    cx[i] = x[i];
                    cy[i] = y[i];
                }
            }

            num = 0;
            for (i = 0; i < x.Length; i++)
            {
                if (out_w[i] > 0.0)
                    num++;
            }
            // Error estimates divide by num - 2, so at least three weighted points are needed;
            // otherwise errors are 0.
            if (num < 3)
            {
                sic = m = 0.0; sslope = m;
                return;
            }

            /* weighted mean of the corrected points */
            meanX = meanY = sumw = 0.0;
            for (i = 0; i < x.Length; i++)
            {
                meanX += out_w[i] * cx[i];
                meanY += out_w[i] * cy[i];
                sumw += out_w[i];
            }
            if (sumw <= 0.0)
                throw new JALTETORException("All weights are 0");
            meanX /= sumw; meanY /= sumw;

            c = d = e = 0.0;
            sumwx2 = sumwxy2 = 0.0;
            for (i = 0; i < x.Length; i++)
            {
                if (out_w[i] > 0.0)
                {
                    sumx = cx[i] - meanX;
                    sumy = cy[i] - meanY;
                    z = out_w[i] * out_w[i];
                    d += z * sumx * sumy / wx[i];
                    e += z * (sumx * sumx / wy[i] - sumy * sumy / wx[i]);
                    c -= z * sumx * sumy / wy[i];
                    sumwx2 += out_w[i] * out_w[i] * sumy / wx[i];
                    sumwxy2 += out_w[i] * out_w[i] * sumx / wx[i];
                }
            }
            // sumwx2 and sumwxy2 are rescaled here and reused in the slope and intercept error
            // terms below.
            sumwx2 *= -2.0 * slope / sumw;
            sumwxy2 *= -2.0 * slope / sumw;

            a = b = g = 0.0;
            for (i = 0; i < x.Length; i++)
            {
                if (out_w[i] > 0.0)
                {
                    sumx = cx[i] - meanX;
                    sumy = cy[i] - meanY;
                    z = out_w[i] * out_w[i];
                    g += out_w[i] * out_w[i] * out_w[i] * sumx * sumy / (wx[i] * wx[i]);
                    /* For slope error */
                    b -= z * (4.0 * slope * (out_w[i] / wx[i])
                        * (sumx * sumx / wy[i] - sumy * sumy / wx[i])
                        - 2.0 * sumy * sumwx2 / wx[i] + 2.0 * sumx * sumwxy2 / wy[i]);
                    /* For intercept error */
                    a -= z / wy[i] * (4.0 * slope * out_w[i] * sumx * sumy / wx[i] + sumy * sumwxy2 + sumx * sumwx2);
                }
            }
            // The slope division is skipped when slope is zero, leaving g at 0.
            if (slope != 0.0) g = 4.0 * slope * g - sumw * sumwx2 * sumwxy2 / slope;
            else g = 0.0;

            double varSlope = 0.0, varIc = 0.0;
            // Error propagation: for each weighted point, derivatives of slope and intercept with
            // respect to its x and y are summed, scaled by the inverse weights.
            for (i = 0; i < x.Length; i++)
            {
                if (out_w[i] > 0)
                {
                    double ga = 0.0, gb = 0.0, gc = 0.0, gd = 0.0;
                    for (int k = 0; k < x.Length; k++)
                    {
                        if (out_w[k] > 0)
                        {
                            sumx = cx[k] - meanX;
                            sumy = cy[k] - meanY;
                            z = out_w[k] * out_w[k];
                            double delta = (k == i) ? 1.0 : 0.0;	/* Kronecker delta */
                            // Derivative of the centred value k with respect to point i: 1 for k
                            // == i, minus that point's share of the weights.
                            denom = delta - out_w[i] / sumw;
                            ga += z * sumy / wx[k] * denom;
                            gb += z * sumx / wy[k] * denom;
                            gc += z * sumy / wy[k] * denom;
                            gd += z * sumx / wx[k] * denom;
                        }
                    }
                    gb *= 2.0;
                    // This uses var from before the update on the next line; on the first point it
                    // is still the slope squared from the last fit pass.
                    denom = 2.0 * slope * d + e - g * var + b * slope - a;
                    var = slope * slope;
                    /* derivatives of slope */
                    double dSlopeX = -(var * ga + slope * gb - gc) / denom;
                    double dSlopeY = -(var * gd - 2.0 * slope * ga - gb / 2.0) / denom;
                    /* derivatives of intercept */
                    double dIcX = (sumwx2 - slope * sumwxy2 - meanX) * dSlopeX - slope * out_w[i] / sumw;
                    double dIcY = (sumwx2 - slope * sumwxy2 - meanX) * dSlopeY + out_w[i] / sumw;
                    varSlope += dSlopeY * dSlopeY / wy[i] + dSlopeX * dSlopeX / wx[i];
                    varIc += dIcY * dIcY / wy[i] + dIcX * dIcX / wx[i];
                }
            }
            // Scaled by residual chi-square over num - 2 degrees of freedom; with 5 points this
            // divides f by 3.
            varSlope *= f / (num - 2);
            varIc *= f / (num - 2);
            sslope = Math.Sqrt(varSlope);
            sic = Math.Sqrt(varIc);		/* standard deviations   */
        }   /* end lsqwt */



      
        #region Perpendicular

        /// <summary>
        /// Perpendicular 2D least squares fit. <see cref="LlsqPerp"/>
        /// </summary>
        /// <param name="x">x array</param>
        /// <param name="y">y array</param>
        /// <param name="slope">slope</param>
        /// <param name="ic">intercept</param>
        /// <param name="ssd">error</param>
        /// <returns>False if input is bad, true if ok</returns>
        public static bool LlsqPerp(double[] x, double[] y, out double slope, out double ic, out double ssd)
        {
            // Outputs are NaN whenever false is returned.
            slope = ic = ssd = Double.NaN;

            if (x == null || y == null || x.Length < 2)
            {
                Console.WriteLine("Input tacs is too short or empty.");
                return false;
            }

            if (x.Length != y.Length)
            {
                Console.WriteLine("x and y must have same lengths");
                return false;
            }

            double sumx = 0.0;
            double sumy = 0.0;

            for (int i = 0; i < x.Length; i++)
            {
                sumx += x[i];
                sumy += y[i];
            }

            sumx /= x.Length;
            sumy /= x.Length;

            double sxy = 0.0;
            double sx2 = 0.0;
            double sy2 = 0.0;

            for (int i = 0; i < x.Length; i++)
            {
                double xrel = x[i] - sumx;
                double yrel = y[i] - sumy;

                sx2 += xrel * xrel;
                sy2 += yrel * yrel;
                sxy += xrel * yrel;
            }

            // Data with no spread in x or in y gives no defined perpendicular direction, so it is
            // rejected.
            if (sx2 < 1.0e-100 || sy2 < 1.0e-100)
                return false;

            // Minimising perpendicular distance about the mean gives sxy*m^2 + (sx2 - sy2)*m - sxy
            // = 0.
            double a = sxy;

            double b = sx2 - sy2;

            double c = -sxy;

            double m1, m2;

            int rootCount = LlsqPerp_Quadratic(a, b, c, out m1, out m2);

            if (rootCount == 0)
            {
                Console.WriteLine("No roots found in quandratic equation.");
                return false;
            }

            a = m1;
            b = -1.0;
            c = sumy - m1 * sumx;

            double smallest = 0.0;
            double d;

            for (int i = 0; i < x.Length; i++)
            {
                // Perpendicular distance from a point to the line a*x + b*y + c = 0.
                d = (a * x[i] + b * y[i] + c) / Math.Sqrt(a * a + b * b);
                smallest += d * d;
            }

            double smallest2;
            if (rootCount == 2)
            {	// has 2 roots
                a = m2; b = -1.0; c = sumy - m2 * sumx;
                smallest2 = 0.0;

                for (int i = 0; i < x.Length; i++)
                {
                    d = (a * x[i] + b * y[i] + c) / Math.Sqrt(a * a + b * b);
                    smallest2 += d * d;
                }
            }
            else
                smallest2 = smallest;

            // Of the two roots, the one with the smaller sum of squared perpendicular distances
            // wins; the other root is perpendicular to the best line.
            if (rootCount == 2 && smallest2 < smallest)
            {
                smallest = smallest2; m1 = m2;
            }

            slope = m1;
            ic = (sumy - m1 * sumx);
            // ssd is the mean squared perpendicular distance, not its root.
            ssd = smallest / x.Length;

            return true;
        }

        /// <summary>
        /// Perpendicular 2D least squares fit for part of the input data
        /// </summary>
        /// <param name="x">x array</param>
        /// <param name="y">y array</param>
        /// <param name="from">start of part</param>
        /// <param name="nr">number part</param>
        /// <param name="slope">slope</param>
        /// <param name="ic">intercept</param>
        /// <param name="ssd">error</param>
        /// <returns>False if input is bad, true if ok</returns>
        public static bool LlsqPerp_2(double[] x, double[] y, int from, int nr, out double slope, out double ic, out double ssd)
        {
            slope = ic = ssd = Double.NaN;

            // Only from + nr is checked; the range from..from+nr-1 must lie within both arrays and
            // nr must be positive for the means.
            if ((nr + from) < 2 || x == null || y == null)
            {
                Console.WriteLine("Input tacs is too short or empty.");
                return false;
            }

            if (x.Length != y.Length)
            {	// sanity check
                Console.WriteLine("x and y must have same lengths");
                return false;
            }

            double sumx = 0.0;
            double sumy = 0.0;

            for (int i = from; i < (nr + from); i++)
            {			// get sum of x and y
                sumx += x[i];
                sumy += y[i];
            }

            sumx /= nr;
            sumy /= nr;

            double sxy = 0.0;      // sum of (x-sumx)*(y-sumy) -- sxy
            double sx2 = 0.0;
            double sy2 = 0.0;

            for (int i = from; i < (nr + from); i++)
            {
                double xrel = x[i] - sumx;
                double yrel = y[i] - sumy;

                sx2 += xrel * xrel;
                sy2 += yrel * yrel;
                sxy += xrel * yrel;
            }

            if (sx2 < 1.0e-100 || sy2 < 1.0e-100)
                return false;

            /* assign coefficients of quadratic equation in slope */
            double a = sxy;
            double b = sx2 - sy2;
            double c = -sxy;

            double m1, m2;

            int rootCount = LlsqPerp_Quadratic(a, b, c, out m1, out m2);

            if (rootCount == 0)
            {
                Console.WriteLine("No roots found in quandratic equation.");
                return false;
            }

            /* calculate sum of normal-component squared of low and high roots */
            a = m1;		/* slope equation is ax + by + c = 0 */
            b = -1.0;
            c = sumy - m1 * sumx;

            double smallest = 0.0;
            double d;

            for (int i = from; i < (nr + from); i++)
            {
                d = (a * x[i] + b * y[i] + c) / Math.Sqrt(a * a + b * b);
                smallest += d * d;
            }

            double smallest2;
            if (rootCount == 2)
            {
                a = m2; b = -1.0; c = sumy - m2 * sumx;
                smallest2 = 0.0;

                for (int i = from; i < (nr + from); i++)
                {
                    d = (a * x[i] + b * y[i] + c) / Math.Sqrt(a * a + b * b);
                    smallest2 += d * d;
                }
            }
            else
                smallest2 = smallest;

            // Selects the root with the smaller summed squared perpendicular distance.
            if (rootCount == 2 && smallest2 < smallest)
            {
                smallest = smallest2; m1 = m2;
            }

            /* output */
            slope = m1;
            ic = (sumy - m1 * sumx);
            ssd = smallest / nr;

            return true;
        }


        /// <summary>
        /// Solve ax^2 + bx + c for roots, return number of roots (0,1,2) m1 &lt;= m2
        /// </summary>
        static int LlsqPerp_Quadratic(double a, double b, double c, out double m1, out double m2)
        {
            m1 = m2 = Double.NaN;

            // With a == 0 the equation is linear; with b also 0 it has no root.
            if (a == 0.0)
            {
                if (b == 0.0) return 0;
                else
                {
                    m1 = m2 = -c / b; return 1;
                }
            }

            double d = b * b - 4.0 * a * c;
            if (d > 0)
            {			/* 2 roots */
                if (b == 0.0)
                {			/* don't need to check for division by 0 */
                    double x = Math.Abs(0.5 * Math.Sqrt(d) / a);
                    m1 = -x;
                    m2 = x;
                }
                else
                {

                    double sign = (b > 0.0) ? 1.0 : -1.0;
                    // q uses the sign of b so the two roots come from q/a and c/q, avoiding
                    // subtraction of nearly equal values.
                    double q = -0.5 * (b + sign * Math.Sqrt(d));
                    double x1 = q / a;
                    double x2 = c / q;
                    if (x1 < x2) { m1 = x1; m2 = x2; }
                    else { m1 = x2; m2 = x1; }
                }
                return 2;
            }

            // A repeated root is returned as two equal roots with count 2.
            if (d == 0.0)
            {			/* 1 root */
                m1 = -0.5 * b / a;
                m2 = -0.5 * b / a;
                return 2;
            }

            return 0;
        }

        #endregion
    }

}
