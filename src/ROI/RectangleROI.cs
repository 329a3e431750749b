using System;
using System.Collections.Generic;

using ValleVik.Common;

using System.Runtime.Serialization.Formatters.Binary;

namespace ValleVik.ROI
{
	/// <summary>
	/// Rectangle ROI anchored at Location, spanning Width along the horizontal direction and Height
	/// along the vertical direction.
	/// </summary>
	public class RectangleROI : ROI, IGeometricalROI
	{
		public double Width;
		public double Height;
		/// <summary>
		/// The horizontal direction steps along X and the vertical one along Y, so Width is
		/// measured in X and Height in Y.
		/// </summary>
		Point vertical_direction = new Point(0, 1, 0);
		Point horizontal_direction = new Point(1, 0, 0);
		public RectangleROI()
			: base()
		{
		}
		public RectangleROI(string name, double x, double y, double z, double width, double height)
			: base(name, ROI_Type.Rectangle, x, y, z)
		{
			this.Width = width;
			this.Height = height;
		}

		public override object Clone()
		{
			RectangleROI m = new RectangleROI();
			m.Height = this.Height;
			m.Location = new Point(this.Location);
			m.ROIName = this.ROIName;
			m.Unit = this.Unit;
			m.Width = this.Width;

			return m;
		}

		public override void Fill(ref MaskImage mask, Fill_Method method)
		{
			// Corners go round the rectangle: p1 is the anchor, p2 is across Width, p3 is the far
			// corner and p4 is across Height.
			Point p1 = (Point)this.Location.Clone();
			Point p2 = this.Location + horizontal_direction * this.Width;
			Point p3 = this.Location + vertical_direction * this.Height + horizontal_direction * this.Width;
			Point p4 = this.Location + vertical_direction * this.Height;

			// Each edge is drawn into the mask as it is traced, and the traced points are kept to
			// find the row spans.
			List<Point> l1 = ImageUtils.maskBresenhamLine2D(ref mask, p1, p2);
			List<Point> l2 = ImageUtils.maskBresenhamLine2D(ref mask, p4, p3);
			List<Point> l3 = ImageUtils.maskBresenhamLine2D(ref mask, p1, p4);
			List<Point> l4 = ImageUtils.maskBresenhamLine2D(ref mask, p2, p3);

			// The edges run along X and Y, so each row of the edge p1-p4 is filled across to the
			// edge p2-p3; both edges are included.
			foreach (Point p in l3)
				for (int x = (int)p.X; x <= (int)p2.X; ++x)
					mask[x, (int)p.Y, (int)p.Z] = 1;

			// The edges are traced again in reverse so pixels that depend on the tracing direction
			// are also marked.
			if (method == Fill_Method.TwoWayBresenham)
			{
				ImageUtils.maskBresenhamLine2D(ref mask, p2, p1);
				ImageUtils.maskBresenhamLine2D(ref mask, p3, p4);
				ImageUtils.maskBresenhamLine2D(ref mask, p4, p1);
				ImageUtils.maskBresenhamLine2D(ref mask, p3, p2);
			}
			
		}

		/// <summary>
		/// The box runs from Location across Width in X and Height in Y, as Fill does, and it has
		/// zero depth in Z.
		/// </summary>
		public override void GetBoundingBox(out double[] low, out double[] high)
		{
			low = new double[] { this.Location.X, this.Location.Y, this.Location.Z };
			high = new double[] { this.Location.X + this.Width, this.Location.Y + this.Height, this.Location.Z };
		}

		double IGeometricalROI.Width
		{
			get { return this.Width; }
		}

		double IGeometricalROI.Height
		{
			get { return this.Height; }
		}
	}
}
