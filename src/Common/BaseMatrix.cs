using System;

namespace ValleVik.Common
{
	/// <summary>
	/// The shape of a matrix and the operations that go through its indexer.
	/// </summary>
	public abstract class BaseMatrix : IMatrix
	{
		private readonly int rows;
		private readonly int cols;

		protected BaseMatrix(int rows, int cols) {
			this.rows = rows;
			this.cols = cols;
		}

		public int RowCount {
			get { return rows; }
		}

		public int ColumnCount {
			get { return cols; }
		}

		public abstract double this[int i, int j] { get; set; }

		public abstract object Clone();

		public virtual void GetColumn(double[] r, int n) {
			for (int i = 0; i < rows; i++) r[i] = this[i, n];
		}

		public virtual void GetRow(double[] r, int n) {
			for (int j = 0; j < cols; j++) r[j] = this[n, j];
		}

		/// <summary>
		/// The matrix product this*b; b must have as many rows as this has columns.
		/// </summary>
		public Matrix Multiply(IMatrix b) {
			if (cols != b.RowCount) throw new ArgumentException("Matrix dimensions do not agree for multiplication");
			Matrix r = new Matrix(rows, b.ColumnCount);
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < b.ColumnCount; j++) {
					double s = 0;
					for (int k = 0; k < cols; k++) s += this[i, k] * b[k, j];
					r[i, j] = s;
				}
			return r;
		}

		public Matrix Add(IMatrix b) {
			return Combine(b, 1.0);
		}

		public Matrix Subtract(IMatrix b) {
			return Combine(b, -1.0);
		}

		private Matrix Combine(IMatrix b, double sign) {
			if (rows != b.RowCount || cols != b.ColumnCount) throw new ArgumentException("Matrix dimensions do not agree");
			Matrix r = new Matrix(rows, cols);
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					r[i, j] = this[i, j] + sign * b[i, j];
			return r;
		}

		/// <summary>
		/// Equal when the shapes and all elements are equal.
		/// </summary>
		public bool Equals(IMatrix other) {
			if (other == null || rows != other.RowCount || cols != other.ColumnCount) return false;
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					if (this[i, j] != other[i, j]) return false;
			return true;
		}

		public override bool Equals(object obj) {
			return Equals(obj as IMatrix);
		}

		public override int GetHashCode() {
			return rows * 31 + cols;
		}
	}
}
