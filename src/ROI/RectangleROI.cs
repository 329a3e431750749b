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
		/// The vertical direction steps along X and the horizontal one along Y, so Height is
		/// measured in X and Width in Y.
		/// </summary>
		Point vertical_direction = new Point(1, 0, 0);
		Point horizontal_direction = new Point(0, 1, 0);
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

			List<Point> endPoints = new List<Point>();
			List<Point> pointsR = new List<Point>();
			// The edge lists are regrouped into start-side and end-side points according to the
			// signs of the two directions.
			if (this.horizontal_direction.Y >= 0)
			{
				l1.Reverse();
				l2.Reverse();
				if (this.vertical_direction.X >= 0)
				{
					endPoints.AddRange(l1);
					endPoints.AddRange(l3);
					
					pointsR.AddRange(l4);
					pointsR.AddRange(l2);
				}
				else
				{
					endPoints.AddRange(l1);
					endPoints.AddRange(l3);
					
					pointsR.AddRange(l4);
					pointsR.AddRange(l2);
				}
			}
			else if (this.vertical_direction.X >= 0)
			{
				endPoints.AddRange(l1);
				endPoints.AddRange(l4);
				
				pointsR.AddRange(l3);
				pointsR.AddRange(l2);
			}
			else
			{
				endPoints.AddRange(l3);				
				endPoints.AddRange(l2);

				pointsR.AddRange(l1);
				pointsR.AddRange(l4);
			}
			
			// j only moves forward, so end points must come in ascending Y order for each start
			// row to meet its matching end.
			int j = 0;
			for (int i = 0; i < l3.Count; ++i)
			{
				// Linear offset of the row: Columns*Rows per Z slice plus Columns per Y row, e.g.
				// 10 columns, 8 rows, z=1, y=2 gives 80+20=100.
				int addOffset = mask.Dimensions.Columns * (int)mask.Dimensions.Rows * (int)endPoints[i].Z + (int)mask.Dimensions.Columns * (int)endPoints[i].Y;
				int start = addOffset + (int)l3[i].X;

			    while ((int)pointsR[j].Y < endPoints[i].Y)
			    {
			        ++j;
			    }

				// The span ends at the column taken from the matched end point's Y, so every pixel
				// from start up to stop is set to 1.
				int stop = addOffset + (int)pointsR[j].Y;

				// This loop only ends when start equals stop exactly, so stop must not lie before
				// start.
				while (start != stop)
				{
					mask[start++] = 1;
				}
			}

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
		/// The box is centred on Location with half Width and half Height on each side, and it has
		/// zero depth in Z.
		/// </summary>
		public override void GetBoundingBox(out double[] low, out double[] high)
		{
			low = new double[] { this.Location.X - this.Width / 2, this.Location.Y - this.Height / 2, this.Location.Z };
			high = new double[] { this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2, this.Location.Z };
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
