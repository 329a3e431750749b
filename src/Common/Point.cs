using System;

namespace ValleVik.Common
{
	/// <summary>
	/// A point (or direction) in 3-D space.
	/// </summary>
	public class Point : Vector, IPoint3Dd, ICloneable
	{
		public Point() : base(3) { }

		public Point(double x, double y, double z) : base(new double[] { x, y, z }) { }

		/// <summary>
		/// Takes the first three values.
		/// </summary>
		public Point(double[] d) : this(d[0], d[1], d[2]) { }

		public Point(float[] d) : this(d[0], d[1], d[2]) { }

		public Point(Point p) : this(p.X, p.Y, p.Z) { }

		public double X {
			get { return this[0]; }
			set { this[0] = value; }
		}

		public double Y {
			get { return this[1]; }
			set { this[1] = value; }
		}

		public double Z {
			get { return this[2]; }
			set { this[2] = value; }
		}

		public double[] ToArray() {
			return new double[] { X, Y, Z };
		}

		public object Clone() {
			return new Point(this);
		}

		public static Point operator +(Point a, Point b) {
			return new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Point operator -(Point a, Point b) {
			return new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Point operator *(Point a, double d) {
			return new Point(a.X * d, a.Y * d, a.Z * d);
		}

		public static Point operator /(Point a, double d) {
			return new Point(a.X / d, a.Y / d, a.Z / d);
		}

		/// <summary>
		/// The right-handed cross product a x b.
		/// </summary>
		public static Point Cross(IPoint3Dd a, IPoint3Dd b) {
			return new Point(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>
		/// The point scaled to unit length.
		/// </summary>
		public static Point Normalize(Point p) {
			return p / Norm(p);
		}

		public override string ToString() {
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
