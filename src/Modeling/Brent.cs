using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public static class Brent
    {
        /// <summary>
        /// CGOLD is 2 minus the golden ratio, the fraction of the larger segment taken by a golden
        /// section step.
        /// </summary>
        private const double CGOLD = 0.381966;
        private const int MaxBrentIter = 100;
        /// <summary>
        /// Absolute tolerance added so the tolerance stays above zero when the minimum is near x =
        /// 0.
        /// </summary>
        private const double ZEPS = 1.0e-10;

        private static double Sign(double a, double b)
        {
            // Gives a the sign of b; b equal to zero counts as positive.
            if (b < 0)
            {
                return (-Math.Abs(a));
            }
            else
            {
                return (Math.Abs(a));
            }
        }

        private static double Gold(double a, double b)
        {
            // Steps past a away from b by the golden ratio, e.g. a=1, b=0 gives 2.618034.
            return a + GOLD * (a - b);
        }

        /// <summary>
        /// Brent's method for minimizing a function.  Bracket has to be determined by <see cref="Bracket"/>.
        /// </summary>
        /// <param name="ax">Lower boundary</param>
        /// <param name="bx">Estimated mimimum</param>
        /// <param name="cx">Upper boundary</param>
        /// <param name="tol">Tollerance to be met before computation stops</param>
        /// <param name="func">Function to be minimized</param>
        /// <param name="xmin">Found minimum</param>
        /// <returns>Function value at minimum</returns>
        public static double Minimize(double ax, double bx, double cx, double tol, SingleValueFunction func, out double xmin)
        {
            //assert ax < bx < cx with bx close to min and func(bx) < min(func(ax), func(cx))

            func.Invoke(ax);
            // These results are discarded; they only add evaluations of func at the bracket
            // points.
            func.Invoke(bx);
            func.Invoke(cx);

            double e = 0; // This will be the distance moved on the step before last.

            double d = 0;

            // a and b are sorted, so ax and cx may be given in any order.
            double a = (ax < cx ? ax : cx);
            // a and b must be in ascending order, though input abscissas need not be.
            double b = (ax > cx ? ax : cx);

            // Abscissa x is the point with the least function value found so far (or the most recent one in case of a tie); w is the point with the second least function value; v is the previous value of w; u is the point at which the function was evaluated most recently. Also initialize e=0, the amount by which the step size is constrained in this instance.

            double v, w, u, x = bx;
            v = w = x;

            double fx = func.Invoke(x);
            double fv = fx;
            double fw = fx;

            for (int iter = 1; iter <= MaxBrentIter; iter++)
            {
                double xm = 0.5 * (a + b);

                // Relative tolerance tied to |x| plus ZEPS, e.g. tol 1e-4 at x=2 gives 2.0001e-4.
                double tol1 = tol * Math.Abs(x) + ZEPS;
                double tol2 = 2.0 * tol1;

                // Stops when the interval around x has shrunk to about 2*tol1.
                if (Math.Abs(x - xm) <= (tol2 - 0.5 * (b - a)))
                {
                    xmin = x;
                    return fx;
                    // Done!
                }

                double p = 0, q = 0, r = 0;

                // A parabolic step is only tried when the step before last was larger than tol1.
                if (Math.Abs(e) > tol1)
                {
                    // Compute from w, v, x, fw, fv, fx.
                    r = (x - v) * (fx - fw);
                    q = (x - w) * (fx - fv);
                    p = (x - w) * q - (x - v) * r;
                    q = 2.0 * (q - r);
                    // Keeps q positive so that p/q carries the sign of the step.
                    if (q > 0) p = -p;
                    q = Math.Abs(q);

                    double etemp = e;
                    e = d;

                    // Line 11
                    if (Math.Abs(p) >= Math.Abs(0.5 * q * etemp) ||
                             p <= q * (a - x) || p >= q * (b - x))
                    {
                        // Line 12: We arrive here for a golden section search, either because p is out of bounds 
                        // (Line 13), or because the previous step was insufficiently effective (Line 19). 
                        // The code guarantees that the golden step is 0.381966 times the larger segment.
                        e = (x >= xm ? a - x : b - x);
                        // Golden step into the larger of the two segments beside x.
                        d = CGOLD * e;
                    }
                    else
                    {
                        // Line 17
                        d = p / q;
                        // Take the parabolic step.
                        u = x + d;

                        // Line 18: If p/q falls in [a; b] and not too close to a or b, then accept the parabolic step 
                        // and jump to Line 20.
                        if (u - a < tol2 || b - u < tol2)
                        {
                            // The parabolic point lies too close to an end, so step tol1 towards
                            // the midpoint instead.
                            d = Sign(tol1, xm - x);
                        }
                    }
                }
                else
                {
                    // Line 13
                    e = (x >= xm ? a - x : b - x);
                    d = CGOLD * e;
                }

                // Arrive here with d computed either from parabolic fit, or else from golden section.
                u = (Math.Abs(d) >= tol1 ? x + d : x + Sign(tol1, d));

                // Function evaluation.
                double fu2 = func.Invoke(u);

                // Housekeeping follows:
                if (fu2 <= fx)
                {
                    // Better point found: the interval shrinks to the side of u and the previous
                    // best becomes w.
                    if (u >= x) a = x;
                    else b = x;

                    v = w;
                    w = x;
                    x = u;

                    fv = fw;
                    fw = fx;
                    fx = fu2;
                }
                else
                {
                    if (u < x) a = u;
                    else b = u;

                    // A worse u still takes the place of w or v when it is better than them, so
                    // later parabolas use the best three points.
                    if (fu2 <= fw || w == x)
                    {
                        v = w;
                        w = u;

                        fv = fw;
                        fw = fu2;
                    }
                    else if (fu2 <= fv || v == x || v == w)
                    {
                        v = u;
                        fv = fu2;
                    }
                } // Done with housekeeping. Back for another iteration.
            }

            // Without convergence after 100 iterations, the best point found so far is returned.
            xmin = x;
            return fx; //NR code returns fx here
        }

        /// <summary>
        /// Brackets a function.
        /// </summary>
        /// <param name="ax">Lower boundary</param>
        /// <param name="bx">Upper boundary</param>
        /// <param name="func">Function to bracket</param>
        /// <param name="axx">Lower boundary as estimated by <c>Bracket</c></param>
        /// <param name="bxx">Upper boundary as estimated by <c>Bracket</c></param>
        /// <param name="cx">Estimate for mid point</param>
        /// <param name="fa">Function value at lower boundary</param>
        /// <param name="fb">Function value at upper boundry</param>
        /// <param name="fc">Function value at estimated mid point</param>
        public static void Bracket(double ax, double bx, SingleValueFunction func, out double axx, out double bxx, out double cx, out double fa, out double fb, out double fc)
        {
            axx = ax;
            bxx = bx;
            fa = func.Invoke(ax);
            fb = func.Invoke(bx);
            // Reorders the points so that going from a to b is downhill; c is searched beyond b.
            if (fb > fa)
            {
                //swap a and b
                double dum = ax;
                axx = ax = bx;
                bxx = bx = dum;
                dum = fb;
                fb = fa;
                fa = dum;
            }
            cx = Gold(bx, ax); // First Guess for c;
            fc = func.Invoke(cx);

            // Loops until fb < fc, i.e. a at or above b and c above b brackets a minimum, or at
            // most MaxBrentIter times (a flat, infinite or NaN function never brackets).
            for (int iter = 0; fb >= fc && iter < MaxBrentIter; iter++)
            // Keep returning here until we bracket.
            {
                /* Compute u by parabolic extrapolation from a; b; c.  */
                double r = (bx - ax) * (fb - fc);
                // TINY is used to prevent any possible
                double q = (bx - cx) * (fb - fa);
                // division by zero.
                double u = bx - ((bx - cx) * q - (bx - ax) * r) /
                  (2.0 * Sign(Math.Max(Math.Abs(q - r), TINY), q - r));

                // Parabolic steps may go at most 100 times the b-to-c distance beyond b.
                double ulim = bx + GLIMIT * (cx - bx);
                // We won't go farther than this.
                /* Test various possibilities:  */

                double fu;
                if ((bx - u) * (u - cx) > 0.0)
                {   /* Parabolic u is between b and c: try it.  */
                    fu = func.Invoke(u);
                    if (fu < fc)
                    {
                        // Got a minimum between b and c.
                        axx = ax = bx;
                        bxx = bx = u;
                        fa = fb;
                        fb = fu;
                        return;
                    }
                    else if (fu > fb)
                    {
                        //Got a minimum between a and u.
                        cx = u;
                        fc = fu;
                        return;
                    }

                    u = Gold(cx, bx);
                    // Use default magnification.
                    fu = func.Invoke(u);
                }
                else if ((cx - u) * (u - ulim) > 0.0)
                {                                                       /* Parabolic fit was between c and its allowed limit.  */
                    fu = func.Invoke(u);
                    if (fu < fc)
                    {
                        bx = cx;
                        cx = u;
                        u = Gold(cx, bx);
                        fb = fc;
                        fc = fu;
                        fu = func.Invoke(u);
                    }
                }
                else if ((u - ulim) * (ulim - cx) >= 0.0)
                {
                    // Limit parabolic u to maximum
                    // allowed value.
                    u = ulim;
                    fu = func.Invoke(u);
                }
                else
                {
                    // Reject parabolic u, use
                    // default magnification.
                    u = Gold(cx, bx);
                    fu = func.Invoke(u);
                }

                /* Eliminate oldest point and continue.  */
                axx = ax = bx;
                bxx = bx = cx;
                cx = u;
                fa = fb;
                fb = fc;
                fc = fu;
            }

            // Out values follow this order: axx and cx are the outer points and bxx the middle one
            // with the lowest value.
            axx = ax;
            bxx = bx;
        }

        private const double GOLD = 1.618034;
        private const double GLIMIT = 100.0;
        private const double TINY = 1.0E-20;
    }
}
