using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ValleVik.Common;
using static ValleVik.Common.Logger;

namespace ValleVik.ROI
{
    /// <summary>
    /// Non-closed ROI consisting of line clips in a trace.
    /// </summary>
    public class TraceROI : ROI
    {
        /// <summary>
        /// Gets the count of points.
        /// </summary>
        public int Count { get { return Points.Count; } }

        /// <summary>
        /// Gets the trace points.
        /// </summary>
        public List<Point> Points = new List<Point>();

        /// <summary>
        /// Construct an empty instance.
        /// </summary>
        public TraceROI() : base(ROI_Type.Trace) { }
        /// <summary>
        /// Construct an instance as copy of an existing ROI.
        /// </summary>
        /// <param name="roi">ROI to be copied.</param>
        public TraceROI(ROI roi)
            : base(roi.ROIName, ROI_Type.Trace, roi.Location.X, roi.Location.Y, roi.Location.Z)
        { }
        /// <summary>
        /// Construct an instance in given position.
        /// </summary>
        /// <param name="x">X-coordinate.</param>
        /// <param name="y">Y-coordinate.</param>
        /// <param name="z">Z-coordinate.</param>
        public TraceROI(int x, int y, int z)
            : base("", ROI_Type.Trace, x, y, z)
        { }
        /// <summary>
        /// Add a point.
        /// </summary>
        /// <param name="x">X position of the point.</param>
        /// <param name="y">Y position of the point.</param>
        public void AddPoint(double x, double y)
        {
            Points.Add(new Point(x, y, this.Location.Z));
        }
        /// <summary>
        /// Add a point.
        /// </summary>
        /// <param name="ROIpoint">The point to add.</param>
        public void AddPoint(Point ROIpoint)
        {
            Points.Add(new Point(ROIpoint.X, ROIpoint.Y, ROIpoint.Z));
        }
        /// <summary>
        /// Add points.
        /// </summary>
        /// <param name="ROIpoints">The points to add.</param>
        public void AddPoint(Point[] ROIpoints)
        {
            foreach (Point p in ROIpoints)
            {
                Points.Add(new Point(p.X, p.Y, p.Z));
            }
        }
        /// <summary>
        /// Replace the points with copies of a list of points.
        /// </summary>
        /// <param name="point_list">The points to set.</param>
        public void SetPoints(List<Point> point_list)
        {
            Points = new List<Point>();
            foreach (Point p in point_list)
            {
                Points.Add(new Point(p.X, p.Y, p.Z));
            }
        }
        /// <summary>
        /// Remove a point.
        /// </summary>
        /// <param name="index">Index of the removed point.</param>
        public void RemovePoint(int index)
        {
            // An index out of range is only logged. RemoveAt still runs and then throws
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= Points.Count)
            {
                Log.Error(this, "Index out of bounds");
            }

            Points.RemoveAt(index);
        }
        /// <summary>
        /// Gets or sets a point at index.
        /// </summary>
        /// <value>The point.</value>
        /// <param name="i">The index.</param>
        public Point this[int i]
        {
            get { return Points[i]; }
            set { Points[i] = (Point)value.Clone(); }
        }
        /// <summary>
        /// Remove all points.
        /// </summary>        
        public void ClearPoints()
        {
            Points.Clear();
        }

        /// <summary>
        /// Fill ROI contents to a given mask image.
        /// Supports two-way Bresenham drawing method, for which several points are needed.
        /// </summary>
        /// <param name="mask">Mask image, ROI mask, that is filled.</param>
        /// <param name="method">Fill method how to fill the ROI to mask.</param>
        public override void Fill(ref MaskImage mask, Fill_Method method)
        {
            // The bounds start from the whole mask, {minX, minY, maxX, maxY}, and are only widened
            // by points that fall outside it.
            int[] borders = new int[] { 0, 0, mask.Dimensions.Columns, mask.Dimensions.Rows };

            if (method == Fill_Method.TwoWayBresenham)
            {
                List<Point> orig_points = new List<Point>();

                for (int i = 0; i < Points.Count; ++i)
                {
                    // Points are stored relative to Location; here they become absolute pixel
                    // coordinates, floored so that the line drawing works on whole pixels. They go
                    // on plane 0 of the one-plane temporary mask.
                    orig_points.Add(new Point(Math.Floor(this.Location.X + Points[i].X), Math.Floor(this.Location.Y + Points[i].Y), 0));

                    if ((int)Math.Floor(orig_points[orig_points.Count - 1].X) < borders[0])
                        borders[0] = (int)orig_points[orig_points.Count - 1].X;
                    if ((int)Math.Floor(orig_points[orig_points.Count - 1].Y) < borders[1])
                        borders[1] = (int)orig_points[orig_points.Count - 1].Y;
                    if ((int)orig_points[orig_points.Count - 1].X > borders[2])
                        borders[2] = (int)orig_points[orig_points.Count - 1].X;
                    if ((int)orig_points[orig_points.Count - 1].Y > borders[3])
                        borders[3] = (int)orig_points[orig_points.Count - 1].Y;
                }
                // The extra 2 leaves a one-pixel empty margin on each side. Example: bounds 0..9
                // give a width of 11, so the traced region cannot touch the edge that the
                // region-grow fill starts from.
                MaskImage temp_mask = new MaskImage(borders[2] - borders[0] + 2, borders[3] - borders[1] + 2, 1);

                for (int i = 0; i < Points.Count; ++i)
                {
                    // The points are shifted by (min - 1) so that the lowest point lands at 1, not
                    // 0, which keeps the margin.
                    orig_points[i].X -= (borders[0] - 1);
                    orig_points[i].Y -= (borders[1] - 1);
                }
                MaskLinesTwoway(ref temp_mask, ref orig_points);

                // The fill marks the area outside the closed trace. The order matters: the lines
                // must be drawn first so that the fill stops at them.
                BoundaryFillRegionGrow(ref temp_mask, 0);

                for (int j = 0; j < mask.Dimensions.Rows; j++)
                    for (int i = 0; i < mask.Dimensions.Columns; ++i)
                    {
                        // This copies back by undoing the shift, reading the temporary mask as a
                        // flat array with row-major indexing. Only set voxels are copied, so what
                        // other ROIs set on this plane stays.
                        if (temp_mask[(j - (borders[1] - 1)) * temp_mask.Dimensions.Columns + (i - (borders[0] - 1))] != 0)
                            mask[i, j, (int)this.Location.Z] = 1;
                    }
            }
            else
            {
                Log.Error(this, "Trace ROI filling with method " + method + " is not supported.");
            }
        }

        /// <summary>
        /// The last point is joined back to the first, so the open trace is closed into a polygon.
        /// </summary>
        static void MaskLinesTwoway(ref MaskImage mask, ref List<Point> points)
        {
            if (points.Count == 0)
                return;

            int i2 = 0;
            for (int i1 = 0; i1 < points.Count; ++i1)
            {
                if (i1 == points.Count - 1)
                    i2 = 0;
                else
                    i2 = i1 + 1;

                // Each segment is drawn in both directions because Bresenham output can differ
                // with direction; the union leaves no gaps the fill could leak through.
                ImageUtils.maskBresenhamLine2D(ref mask, points[i1], points[i2]);
                ImageUtils.maskBresenhamLine2D(ref mask, points[i2], points[i1]);
            }
        }
        /// <summary>
        /// Gets a string representing the content of this ROI.
        /// </summary>        
        /// <returns>
        /// String representing this ROI.
        /// </returns>
        public override string ToString()
        {
            StringBuilder returnValue = new StringBuilder();
            foreach (Point p in Points)
            {
                returnValue.Append(" (" + p.X.ToString("f4", CultureInfo.InvariantCulture));
                returnValue.Append(", " + p.Y.ToString("f4", CultureInfo.InvariantCulture));
                returnValue.Append(", " + p.Z.ToString("f4", CultureInfo.InvariantCulture));
                returnValue.Append(")");
            }

            return returnValue.ToString();
        }


        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override object Clone()
        {
            TraceROI roi = new TraceROI();
            roi.Location = new Point((double[])(Vector)this.Location);
            // SetPoints copies each point, so editing a point in the clone leaves this ROI as it
            // is.
            roi.SetPoints(Points);
            roi.ROIName = this.ROIName;
            roi.Unit = this.Unit;
            return roi;
        }
        /// <summary>
        /// Gets the ROI bounding box coordinates.
        /// </summary>
        /// <param name="low">Lowest coordinates of the bounding box.</param>
        /// <param name="high">Highest coordinates of the bounding box.</param>
        public override void GetBoundingBox(out double[] low, out double[] high)
        {
            // With no points, low stays at MaxValue and high at MinValue, so low is greater than
            // high.
            low = new double[3] { double.MaxValue, double.MaxValue, double.MaxValue };
            high = new double[3] { double.MinValue, double.MinValue, double.MinValue };

            // X and Y of the points are offsets from Location, as in Fill; Z is the plane itself.
            foreach (Point p in Points)
            {
                double x = this.Location.X + p.X, y = this.Location.Y + p.Y;
                if (x < low[0])
                    low[0] = x;
                if (y < low[1])
                    low[1] = y;
                if (p.Z < low[2])
                    low[2] = p.Z;
                if (x > high[0])
                    high[0] = x;
                if (y > high[1])
                    high[1] = y;
                if (p.Z > high[2])
                    high[2] = p.Z;
            }
        }
    }
}
