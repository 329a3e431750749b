namespace ValleVik.Modeling
{
    /// <summary>
    ///  Performs line minimum with Brent method.
    /// </summary>
    public static class Linemethod
    {

        public const double BrentTolerance = 2.0e-4;


        /// <summary>
        /// Performs 1D Brent minimum search on given function
        /// </summary>
        /// <param name="func">The function to minimize</param>
        /// <param name="startPoint">Start line point, also receives the end point</param>
        /// <param name="startDirection">Line direction, also receives the end direction</param>
        /// <returns>Value of function after optimization</returns>
        public static double LineMinimum(SingleValueFunction func, double[] startPoint, double[] startDirection)
        {
            return LineMinimum(func, startPoint, startDirection, startPoint, startDirection);
        }


        /// <summary>
        /// Performs 1D Brent minimum search on given function
        /// </summary>
        /// <param name="func">The function to minimize</param>
        /// <param name="startPoint">Start line point</param>
        /// <param name="startDirection">Line direction</param>
        /// <param name="endPoint">End line point</param>
        /// <param name="endDirection">End line direction</param>
        /// <returns>Value of function after optimization</returns>
        public static double LineMinimum(SingleValueFunction func, double[] startPoint, double[] startDirection, double[] endPoint, double[] endDirection)
        {
            // Bracketing starts from step factors -0.5 and 0.5 along the direction.
            double ax = -0.5;   /* Initial guess for brackets */
            double bx = 0.5;

            /* Search for bracket points */
            double a, b, c, fa, fb, fc;
            Brent.Bracket(ax, bx, func, out a, out b, out c, out fa, out fb, out fc);

            /* Perform Brent minimization */
            double xmin;
            double fmin = Brent.Minimize(a, b, c, BrentTolerance, func, out xmin);

            /* Assign values to point and direction */
            for (int i = 0; i < startPoint.Length; i++)
            {
                // xmin is a step factor: the direction is scaled by it and the point moved by the
                // scaled direction. In the overload that passes the same arrays, startPoint and
                // startDirection are overwritten in place.
                endDirection[i] = startDirection[i] * xmin;
                endPoint[i] = startPoint[i] + endDirection[i];
            }

            return fmin;

        }   /* linmin */


    }
}
