using System;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.ROI
{
    public class TPCROIException : ValleVik.Common.JALTETORException
    {
        public TPCROIException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Ellipse ROI in one plane; width and height are its full extents, and angle is in radians.
    /// </summary>
    public class EllipseROI : ROI, IGeometricalROI
    {
        private double width;
        private double height;
        private double angle;

        // Really basic constructor
        public EllipseROI(double x, double y, double z, double width, double height)
            : base(ROI_Type.Ellipse)
        {
            Location = new Point(x, y, z);
            this.width = width;
            this.height = height;
        }

        public EllipseROI() : base(ROI_Type.Ellipse)
        {
        }


        public override object Clone()
        {
            EllipseROI roi = new EllipseROI();
            roi.width = this.width;
            roi.height = this.height;
            roi.angle = this.angle;
            // Copies the location coordinates so the clone does not share the Point.
            roi.Location = new Point((double[])(Vector) this.Location); // clone.
            roi.ROIName = this.ROIName;
            roi.Unit = this.Unit;

            return roi;
        }

        /// <summary>
        /// Fills the ellipse outline scanline by scanline. It assumes a convex outline, so one X
        /// span per image row.
        /// </summary>
        public override void Fill(ref MaskImage mask, Maskable.Fill_Method method)
        {
            // Scan through ROI by rotating around ellipse (Parametric equation)

            // About one point per 1/3 pixel
            double Angular_sampling = Math.Max(100, Math.PI * Math.Max(Math.Abs(width), Math.Abs(height)));
            List<Point> pointlist = new List<Point>();

            double sinusA = Math.Sin(angle);
            double cosusA = Math.Cos(angle);

            int Y = 0;

            double partTheta = 0;
            double endTheta = 2.0 * Math.PI;   // because 2*pi radians in circle

            // At least 100 samples around the outline, and one per pixel of the circle on the larger
            // semi-axis, so that consecutive samples stay within one pixel and no image row is skipped.
            double step = (2.0 * Math.PI) / Angular_sampling; // each step in rotation
            // generate points on the circle using the rotating ellipse

            for (partTheta = 0.0; partTheta < endTheta; partTheta += step)
            {
                double sinus_T = Math.Sin(partTheta);
                double cosus_T = Math.Cos(partTheta);

                // Rotates the parametric point by angle around the centre, then truncates to an
                // integer pixel.
                int X = (int)(Location.X + (width / 2 * cosus_T * cosusA - height / 2 * sinus_T * sinusA));
                int Y2 = (int)(Location.Y + (width / 2 * cosus_T * sinusA + height / 2 * sinus_T * cosusA));

                pointlist.Add(new Point(X, Y2, Location.Z)); // created point gets put in a List structure
            }


            // sort points into list by ascending Y-coordinate
            pointlist.Sort(delegate(Point a, Point b) {
                if (a.Y < b.Y) return -1;
                if (a.Y > b.Y) return 1;
                if (a.X < b.X) return -1;
                if (a.X > b.X) return 1;
                return 0;
            });

            // Create a list of X-values for each scanline 
            List<Point> start_X = new List<Point>();  // starting X values for each scanline
            List<Point> last_X = new List<Point>();   // ending X values for each scanline

            for (int i = 0; i < pointlist.Count; i++)
            {
                Y = (int)pointlist[i].Y;
                // first and last point with the same Y-coordinate bound the scanline
                start_X.Add(pointlist[i]);
                while (i + 1 < pointlist.Count && pointlist[i + 1].Y == Y) i++;
                last_X.Add(pointlist[i]);
            }


            // Start filling the mask elements from X coordinate.
            for (int i = 0; i < start_X.Count; i++)
            {
                // Linear voxel index = x + z·columns·rows + y·columns. Nothing is clipped, so an
                // ellipse crossing the image edge writes into neighbouring rows or out of range.
                int mask_pos = (int)start_X[i].X + (int)Location.Z * mask.Dimensions.Columns * mask.Dimensions.Rows + (int)start_X[i].Y * mask.Dimensions.Columns;
                int mask_end = (int)last_X[i].X + (int)Location.Z * mask.Dimensions.Columns * mask.Dimensions.Rows + (int)last_X[i].Y * mask.Dimensions.Columns;
                Y = mask_pos;

                while (Y <= mask_end)
                {
                    mask[Y] = 1.0f;
                    Y++;
                }
            }
        }

        /// <summary>
        /// This box uses width and height as full extents and ignores angle.
        /// </summary>
        public override void GetBoundingBox(out double[] low, out double[] high)
        {
            low = new double[3] { this.Location.X - this.width / 2, this.Location.Y - this.height / 2, this.Location.Z };
            high = new double[3] { this.Location.X + this.width / 2, this.Location.Y + this.height / 2, this.Location.Z };
        }

        #region IGeometricalROI Members

        double IGeometricalROI.Width
        {
            get { return this.width; }
        }

        double IGeometricalROI.Height
        {
            get { return this.height; }
        }

        #endregion
    }


}
