using System;

namespace ValleVik.Common
{
	/// <summary>
	/// Double Matrix class
	/// This is a non-serializable class since objects are too large to be saved in .NET Configuration files (such as for Parameter lists)
	/// </summary>
	public class Matrix : BaseMatrix
	{
		/// <summary>
		/// Storage is column-major: val[column][row], so val.Length is the column count and each
		/// inner array has RowCount entries. Every accessor swaps indices to match.
		/// </summary>
		private double[][] val;

		#region Constructors
		/// <summary>
		/// Initializes a new matrix with the given dimensions
		/// </summary>
		/// <param name="m">the number of rows in the matrix</param>
		/// <param name="n">the number of columns in the matrix</param>
		public Matrix(int m, int n) : base(m, n){
			//initialize a jagged array, and write values column by column, which is 
			//very efficient with the way arrays are stored in memory
			val = new double[n][];
			// One inner array per column, each of length m (the row count), zero-filled by the
			// runtime.
			for (int i = 0; i < val.Length; i++)
			{
				val[i] = new double[m];
			}
		}

		/// <summary>
		/// Initializes a new square matrix with the given dimensions
		/// </summary>
		/// <param name="n">the number of rows and columns in the matrix</param>
		public Matrix(int n) : this(n,n) { }

		/// <summary>
		/// Initializes a new matrix with the values of the given matrix type
		/// </summary>
		/// <param name="m">a matrix, where the values will be copied</param>
		public Matrix(IMatrix m) : this(m.RowCount, m.ColumnCount){
			// Copies element by element through the indexer, so any IMatrix works as a source
			// whatever its own storage.
			for (int i = 0; i < RowCount; i++)
			{
				for (int j = 0; j < ColumnCount; j++)
				{
					this[i, j] = m[i, j];
				}
			}
		}

		/// <summary>
		/// Initializes a new matrix with the given values
		/// </summary>
		/// <param name="m">the elements of the matrix in an array of columns</param>
		public Matrix(double[][] m) : this(m[0].Length, m.Length)  {
			for (int i = 0; i < RowCount; i++)
			{
				for (int j = 0; j < ColumnCount; j++)
				{
					// Source is indexed [column][row], the same layout as val.
					this[i, j] = m[j][i];
				}
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Both directions go through Get and Set, which swap to val[j][i].
		/// </summary>
		public override double this[int i, int j] {
			get { return this.Get(i,j); }
			set { this.Set(i,j,value); }
		}

		#endregion

		#region Retrieve and Set methods (required for IMatrix interface)
		
		/// <summary>
		/// Copies the first RowCount entries of stored column n straight out of the column-major
		/// storage; r must hold at least RowCount values.
		/// </summary>
		public override void GetColumn(double[] r, int n)
		{
			Array.Copy(val[n], r, RowCount);
		}

		/// <summary>
		/// Returns a copy of the given column of the matrix in a Vector (used for multiplication)
		/// </summary>
		/// <param name="n">the 0-based column to be copied</param>
		/// <returns>a Vector containing the values of the given column of the matrix</returns>
		public Vector GetColumnVector(int n)
		{
			// Relies on an implicit double[] to Vector conversion for the return.
			double[] result = new double[RowCount];
			GetColumn(result, n);
			return result;
		}

		/// <summary>
		/// Returns a copy of the given row of the matrix in a Vector (used for multiplication)
		/// </summary>
		/// <param name="n">the 0-based row to be copied</param>
		/// <returns>a Vector containing the values of the given row of the matrix</returns>
		public Vector GetRowVector(int n)
		{
			double[] result = new double[ColumnCount];
			GetRow(result, n);
			return result;
		}

		/// <summary>
		/// Gets the value of the matrix element i,j, using 0-based indexing
		/// </summary>
		/// <param name="i">the 0-based index of the row</param>
		/// <param name="j">the 0-based index of the column</param>
		/// <returns>the a value, the row and column given by the indices</returns>
		public double Get(int i, int j)
		{
			// Row i, column j lives at val[j][i]; out-of-range indices throw
			// IndexOutOfRangeException.
			return val[j][i];
		}

		/// <summary>
		/// Sets the value of the matrix element i,j, using 0-based indexing
		/// </summary>
		/// <param name="i">the 0-based index of the row</param>
		/// <param name="j">the 0-based index of the column</param>
		/// <param name="v">the value to set</param>
		public void Set(int i, int j, double v)
		{
			val[j][i] = v;
		} 
		#endregion

		#region Add, Subtract and Multiply with scalars

		/// <summary>
		/// adds a scalar to the matrix
		/// </summary>
		/// <param name="d">the scalar to be added</param>
		/// <returns>a matrix with each element containing the result of the operation.</returns>
		public Matrix Add(double d)
		{
			// Returns a new matrix; this instance is left unchanged. Subtract and Multiply follow
			// the same rule.
			Matrix result = new Matrix(RowCount, ColumnCount);
			for (int j = 0; j < RowCount; j++)
			{
				for (int i = 0; i < ColumnCount; i++)
				{
					result[j, i] = this[j, i] + d;
				}
			}
			return result;
		}

		/// <summary>
		/// subtracts a scalar from the matrix
		/// </summary>
		/// <param name="d">the scalar to be subtracted</param>
		/// <returns>a matrix with each element containing the result of the operation.</returns>
		public Matrix Subtract(double d)
		{
			Matrix result = new Matrix(RowCount, ColumnCount);
			for (int j = 0; j < RowCount; j++)
			{
				for (int i = 0; i < ColumnCount; i++)
				{
					result[j, i] = this[j, i] - d;
				}
			}
			return result;
		}

		/// <summary>
		/// multiply each value in the matrix by a scalar
		/// </summary>
		/// <param name="d">the scalar multiplier</param>
		/// <returns>a matrix with each element containing the result of the operation.</returns>
		public Matrix Multiply(double d)
		{
			Matrix result = new Matrix(RowCount, ColumnCount);
			for (int j = 0; j < RowCount; j++)
			{
				for (int i = 0; i < ColumnCount; i++)
				{
					result[j, i] = this[j, i] * d;
				}
			}
			return result;
		}
		#endregion

		#region Static creation methods

		/// <summary>
		/// Create a matrix from a set of vectors (must be same length, they will become columns)
		/// </summary>
		/// <param name="cols">Vectors to form columns (params keyword permits comma separated arguments or an array)</param>
		/// <returns>new matrix</returns>
		public static Matrix CreateFromColumns(params double[][] cols)
		{
			// Column count comes from the number of arrays and row count from the first; an empty
			// argument throws on cols[0].
			int cc = cols.Length;
			int rc = cols[0].Length;

			Matrix result = new Matrix(rc, cc);

			for (int j = 0; j < rc; j++)
				for (int i = 0; i < cc; i++)
					result[j, i] = cols[i][j];

			return result;
		}

		/// <summary>
		/// Create a matrix from a set of vectors (must be same length, they will become rows)
		/// </summary>
		/// <param name="rows">Vectors to form rows (params keyword permits comma separated arguments or an array)</param>
		/// <returns>new matrix</returns>
		public static Matrix CreateFromRows(params double[][] rows)
		{
			// Row count comes from the number of arrays and column count from the first row;
			// shorter later rows throw, longer ones are truncated.
			int rc = rows.Length;
			int cc = rows[0].Length;

			Matrix result = new Matrix(rc, cc);

			for (int j = 0; j < rc; j++)
				for(int i = 0; i < cc; i++)
					result[j, i] = rows[j][i];

			return result;
		}

		/// <summary>
		/// Create a transposed matrix
		/// </summary>
		/// <param name="a">the matrix to be transposed</param>
		/// <returns>a new, transposed matrix.</returns>
		public static Matrix Transpose(Matrix a)
		{
			// Dimensions swap, so a 2x3 input yields a 3x2 result with result[j, i] = a[i, j].
			Matrix result = new Matrix(a.ColumnCount, a.RowCount);

			for (int j = 0; j < result.RowCount; j++)
				for (int i = 0; i < result.ColumnCount; i++)
					result[j, i] = a[i, j];

			return result;
		}

		/// <summary>
		/// Create a negated matrix (each element's sign swapped)
		/// </summary>
		/// <param name="a">the matrix to be negated</param>
		/// <returns>a new, negated matrix.</returns>
		public static Matrix Negate(Matrix a)
		{
			Matrix result = new Matrix(a.RowCount, a.ColumnCount);

			for (int j = 0; j < result.RowCount; j++)
				for (int i = 0; i < result.ColumnCount; i++)
					result[j, i] = -a[j, i];

			return result;
		}

		/// <summary>
		/// Expands a matrix by adding n rows and n columns in front of the existing ones.
		/// The new rows and columns are filled with zero, except the diagonal elements, which are 1.
		/// </summary>
		/// <param name="a">The matrix to be expanded</param>
		/// <param name="n"> The number of rows and columns to be added</param>
		public static Matrix Expand(Matrix a, int n)
		{
			// Example: a 2x2 with n = 1 becomes 3x3, the original shifted to rows and columns
			// 1..2, with result[0,0] = 1 and the rest of row 0 and column 0 left zero.
			Matrix result = new Matrix(a.RowCount + n, a.ColumnCount + n);

			//copy contents of previous matrix
			for (int j = 0, v = n; j < a.RowCount; j++, v++)
				for (int i = 0, w = n; i < a.ColumnCount; i++, w++)
					result[v, w] = a[j, i];

			//create the identity matrix
			for (int j = 0; j < n; j++)
				result[j, j] = 1;

			return result;
		}

		/// <summary>
		/// Generates an identity matrix of a given size
		/// </summary>
		/// <param name="n"> The number of rows and columns</param>
		/// <returns>A new identity matrix</returns>
		public static Matrix Identity(int n)
		{
			// A new matrix is all zeros, so only the diagonal needs setting.
			Matrix result = new Matrix(n, n);
			for (int i = 0; i < n; i++)
				result[i, i] = 1;

			return result;
		}

		#endregion

		#region Operators

		/// <summary>
		/// Multiplies two matrices, where the first is of the dimensions mxn
		/// and the second is of the dimensions nxk
		/// </summary>
		/// <param name="a">First matrix (mxn) </param>
		/// <param name="b">Second matrix</param>
		/// <returns>A matrix (mxk) </returns>
		public static Matrix operator *(Matrix a, IMatrix b) { return a.Multiply(b); }
		/// <summary>
		/// Commutative operator for multiplying a Matrix with a double
		/// </summary>
		/// <param name="b">the double input</param>
		/// <param name="a">the Matrix input</param>
		/// <returns>The multiplied matrix</returns>
		public static Matrix operator *(double b, Matrix a) { return a * b; }
		/// <summary>
		/// Multiplies each value in the matrix by a scalar
		/// </summary>
		/// <param name="a">Matrix to be multiplied</param>
		/// <param name="b">double scalar</param>
		/// <returns>Multiplied matrix</returns>
		public static Matrix operator *(Matrix a, double b) { return a.Multiply(b); }

		/// <summary>
		/// Multiplies a matrix by a scalar(1/double)
		/// </summary>
		/// <param name="a">Matrix to be multiplied</param>
		/// <param name="b">double scalar</param>
		/// <returns>Multiplied matrix</returns>
		public static Matrix operator /(Matrix a, double b) { return a.Multiply(1/b); }
		
		/// <summary>
		/// Sums two matrices with same dimensions
		/// </summary>
		/// <param name="a">First matrix</param>
		/// <param name="b">Second matrix</param>
		/// <returns>Summed matrix</returns>
		public static Matrix operator +(Matrix a, Matrix b) { return a.Add(b); }
		
		/// <summary>
		/// Subtracts two matrices with same dimensions
		/// </summary>
		/// <param name="a">First matrix</param>
		/// <param name="b">Second matrix</param>
		/// <returns>Matrix with the difference between elements of matrix a and b</returns>
		public static Matrix operator -(Matrix a, Matrix b) { return a.Subtract(b); }
		

		/// <summary>
		/// Multiplies a vector with a matrix (horizontal vector on the left)
		/// </summary>
		/// <param name="v">the vector</param>
		/// <param name="a">the matrix</param>
		/// <returns>A vector which of the length of the number of columns of 
		/// the matrix. For each column the vector is multiplied with 
		/// the corresponding vertical vector in the matrix</returns>
		public static Vector operator *(Vector v, Matrix a) {
			// Entry i is the dot product of v with column i, so v needs RowCount elements.
			Vector result = new Vector(a.ColumnCount);

			for (int i = 0; i < result.Length; i++)
				result[i] = v * a.GetColumnVector(i);

			return result;
		}

		/// <summary>
		/// Multiplies a matrix with a vector (vertical vector on the right)
		/// </summary>
		/// <param name="a">the matrix</param>
		/// <param name="v">the vector</param>
		/// <returns>A vector which of the length of the number of rows of 
		/// the matrix. For each row the vector is multiplied with the 
		/// corresponding horizontal vector in the matrix</returns>
		public static Vector operator *(Matrix a, Vector v) {
			// Entry i is the dot product of v with row i, so v needs ColumnCount elements.
			Vector result = new Vector(a.RowCount);

			for (int i = 0; i < result.Length; i++)
				result[i] = v * a.GetRowVector(i);

			return result;
		}
		
		/// <summary>
		/// Converts 2D double array into a matrix
		/// </summary>
		/// <param name="d">2D double array</param>
		/// <returns>2D matrix</returns>
		public static implicit operator Matrix(double[][] d){
			// The jagged array is read as rows here, while the double[][] constructor reads it as
			// columns; the two give transposed results for the same array.
			return CreateFromRows(d);
		}

		/// <summary>
		/// Converts 2D matrix into a jagged double array
		/// </summary>
		/// <param name="m">2D Matrix </param>
		/// <returns>jagged Double rrray</returns>
		public static implicit operator double[][] (Matrix m)
		{
			// Output is row-major, the inverse of the implicit conversion from double[][], so a
			// round trip keeps the shape.
			double[][] result = new double[m.RowCount][];
			for (int j = 0; j < m.RowCount; j++)
			{
				result[j] = new double[m.ColumnCount];
				for (int i = 0; i < m.ColumnCount; i++)
				{
					result[j][i] = m[j, i];
				}
			}
			return result;
		}


		/// <summary>
		/// Converts a Vector to a matrix, both explicity and implict possible since a vector can only be
		/// converted into a single row matrix
		/// </summary>
		public static explicit operator Matrix(Vector v) {
			// The vector becomes a single row matrix of 1 x length.
			return Matrix.CreateFromRows(v);
		}
		#endregion

		#region Object stuff
		/// <summary>
		/// Combines the base hash with the reference hash of the storage array, so two matrices
		/// with equal values can hash differently.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode() ^ val.GetHashCode();
		}

		public override object Clone()
		{
			// Deep copy: the IMatrix constructor allocates fresh storage.
			return new Matrix((IMatrix)this);
		}
		#endregion
	}
}
