using System.Collections.Generic;

namespace ValleVik.Image
{
    /// <summary>
    /// Linear map from a stored value to its physical value: Slope * stored + Intercept.
    /// </summary>
    public struct Scaling
    {
        public double Slope;
        public double Intercept;

        public Scaling(double slope, double intercept)
        {
            Slope = slope;
            Intercept = intercept;
        }

        public double Scale(double v)
        {
            return Slope * v + Intercept;
        }

        /// <summary>
        /// The inverse of Scale; callers check for a zero slope first.
        /// </summary>
        public double Unscale(double v)
        {
            return (v - Intercept) / Slope;
        }
    }

    /// <summary>
    /// One scaling per frame, or one per plane when the list holds an entry for every plane.
    /// </summary>
    public class FrameScaling : IImageScaling
    {
        private Dimensions dims;
        private IList<Scaling> scalings;

        public FrameScaling(Dimensions d, IList<Scaling> s)
        {
            dims = d;
            scalings = s;
        }

        public Scaling ScalingForPlane(int p)
        {
            return scalings.Count == dims.TotalPlanes ? scalings[p] : scalings[p / dims.Planes];
        }
    }

    /// <summary>
    /// The same scaling for every plane.
    /// </summary>
    public class ImageScaling : IImageScaling
    {
        private Scaling scaling;

        public ImageScaling(Scaling s)
        {
            scaling = s;
        }

        public Scaling ScalingForPlane(int p)
        {
            return scaling;
        }
    }
}
