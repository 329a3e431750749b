using System;

namespace ValleVik.Common
{
	/// <summary>
	/// A vector of doubles. Conversions from double[] copy the array, so a vector never shares
	/// storage with the array it was made from.
	/// </summary>
	public class Vector
	{
		private double[] val;

		public Vector(int n)
		{
			val = new double[n];
		}

		public Vector(double[] d)
		{
			val = (double[])d.Clone();
		}

		public int Length {
			get { return val.Length; }
		}

		public double this[int i] {
			get { return val[i]; }
			set { val[i] = value; }
		}

		public static implicit operator Vector(double[] d) {
			return new Vector(d);
		}

		public static implicit operator double[](Vector v) {
			return (double[])v.val.Clone();
		}

		public static Vector operator +(Vector a, Vector b) {
			Vector r = new Vector(a.Length);
			for (int i = 0; i < r.Length; i++) r[i] = a[i] + b[i];
			return r;
		}

		public static Vector operator -(Vector a, Vector b) {
			Vector r = new Vector(a.Length);
			for (int i = 0; i < r.Length; i++) r[i] = a[i] - b[i];
			return r;
		}

		public static Vector operator -(Vector a) {
			return a * -1.0;
		}

		public static Vector operator *(Vector a, double d) {
			Vector r = new Vector(a.Length);
			for (int i = 0; i < r.Length; i++) r[i] = a[i] * d;
			return r;
		}

		public static Vector operator *(double d, Vector a) {
			return a * d;
		}

		public static Vector operator /(Vector a, double d) {
			return a * (1.0 / d);
		}

		/// <summary>
		/// The dot product.
		/// </summary>
		public static double operator *(Vector a, Vector b) {
			return Dot(a.val, b.val);
		}

		public static double Dot(double[] a, double[] b) {
			double s = 0;
			for (int i = 0; i < a.Length; i++) s += a[i] * b[i];
			return s;
		}

		/// <summary>
		/// The Euclidean length.
		/// </summary>
		public static double Norm(double[] a) {
			return Math.Sqrt(Dot(a, a));
		}

		/// <summary>
		/// Adds d to every element of a, in place.
		/// </summary>
		public static void Add(double[] a, double d) {
			for (int i = 0; i < a.Length; i++) a[i] += d;
		}

		/// <summary>
		/// r = a - b; r may be b itself, and is allocated when null.
		/// </summary>
		public static void Dif(double[] a, double[] b, ref double[] r) {
			if (r == null) r = new double[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = a[i] - b[i];
		}

		public static Vector Range(double[] a, int start, int count) {
			Vector r = new Vector(count);
			Array.Copy(a, start, r.val, 0, count);
			return r;
		}

		/// <summary>
		/// The unit vector of length n along axis i.
		/// </summary>
		public static Vector Unit(int n, int i) {
			Vector r = new Vector(n);
			r[i] = 1.0;
			return r;
		}
	}
}
