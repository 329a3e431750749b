using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public static class LinearEquations
    {
        /// <summary>
        /// Gauss-Jordan (regression normal equations)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static Vector GaussJordan(Matrix a, Vector b)
        {
            // Solves the least squares normal equations (AᵀA)x = Aᵀb; an underdetermined system is
            // only logged.
            if (a.RowCount < a.ColumnCount)
            {
                Logger.Log.Error(null, "System is underdetermined");
            }

            Matrix t = Matrix.Transpose(a);
            Matrix A = t * a;
            // Aᵀb is turned into an n×1 right-hand side matrix for the in-place solver.
            Matrix B = t*Matrix.Transpose((Matrix)b); //make b a vertical vector (actually n matrices but only 1 used)

            // Solution overwrites B; A is replaced by the inverse of AᵀA.
            GaussJordan(ref A, A.RowCount, ref B, 1);

            Vector v = B.GetColumnVector(0);

            return v;
        }

        /// <param name="a">coefficient matrix (modified)</param>
        /// <param name="n">number of rows in A</param>
        /// <param name="b">right hand side matrix of dimension n*m (is overwritten)</param>
        /// <param name="m">number of response vectors</param>
        /// <returns>solution matrix in b</returns>
        public static void GaussJordan(ref Matrix A, int n, ref Matrix B, int m)
        {
            if (n < A.ColumnCount)
            {
                Logger.Log.Error(null, "System is underdetermined");
            }
            if (n != B.RowCount || m > B.ColumnCount || m <= 0)
            {
                Logger.Log.Error(null, "Dimension mismatch");
            }

            // Full pivoting: ipiv marks used columns, and jrow and jcol record swaps to undo at
            // the end.
            int ipvt = -1, jpvt = -1;
            int[] jcol = new int[n];
            int[] jrow = new int[n];
            int[] ipiv = new int[n];

            for (int i = 0; i < n; i++)
            {
                double big = 0.0;

                for (int j = 0; j < n; j++)
                {
                    if (ipiv[j] != 1)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            if (ipiv[k] == 0)
                            {
                                double d = Math.Abs(A[j, k]);
                                // Uses >= so a pivot is still chosen in a zero matrix; a zero
                                // pivot is then only logged.
                                if (d >= big)
                                {
                                    //certainly search max col index twice, but seem to be necessary
                                    big = d;
                                    ipvt = j;
                                    jpvt = k;
                                }
                            }
                            else if (ipiv[k] > 1)
                            {
                                Logger.Log.Error(null, "Singular Matrix");
                            }
                        }
                    }
                }

                ipiv[jpvt]++;
                // Swaps rows so that the pivot lies on the diagonal; matching B rows are swapped
                // too.
                if (ipvt != jpvt)
                {
                    for (int l = 0; l < n; l++)
                    {
                        double swapTemp = A[ipvt, l];
                        A[ipvt, l] = A[jpvt, l];
                        A[jpvt, l] = swapTemp;
                    }
                    for (int l = 0; l < m; l++)
                    {
                        double swapTemp = B[ipvt, l];
                        B[ipvt, l] = B[jpvt, l];
                        B[jpvt, l] = swapTemp;
                    }
                }
                jrow[i] = ipvt;
                jcol[i] = jpvt;
                if (A[jpvt, jpvt] == 0.0)
                {
                    Logger.Log.Error(null, "Singular Matrix");
                }


                double pivinv = 1.0 / A[jpvt, jpvt];
                // Set to 1 before scaling so the row ends up holding the inverse, column by
                // column.
                A[jpvt, jpvt] = 1.0;
                for (int l = 0; l < n; l++)
                {
                    A[jpvt, l] *= pivinv;
                }

                for (int l = 0; l < m; l++)
                {
                    B[jpvt, l] *= pivinv;
                }

                for (int ll = 0; ll < n; ll++)
                {
                    if (ll != jpvt)
                    {
                        double dum = A[ll, jpvt];
                        // Cleared first so the update leaves -dum*pivinv in this column, as the
                        // in-place inverse needs.
                        A[ll, jpvt] = 0.0;
                        for (int l = 0; l < n; l++)
                        {
                            A[ll, l] -= A[jpvt, l] * dum;
                        }
                        for (int l = 0; l < m; l++)
                        {
                            B[ll, l] -= B[jpvt, l] * dum;
                        }
                    }
                }
            }/* .............Finished reduction */

            // Undoes the row swaps as column swaps in reverse order to recover the inverse of the
            // original matrix.
            for (int l = n - 1; l >= 0; l--)
            {
                if (jrow[l] != jcol[l])
                {
                    for (int k = 0; k < n; k++)
                    {
                        double swapTemp = A[k, jrow[l]];
                        A[k, jrow[l]] = A[k, jcol[l]];
                        A[k, jcol[l]] = swapTemp;
                    }
                }
            }
        } /* .............GaussJordan for singular systems */

        /// <summary>
        /// Solves an upper triangular system from the last row up; with more columns than rows only
        /// the square part is used.
        /// </summary>
        public static Vector BackSub(Matrix a, Vector b)
        {
            if (b.Length != a.RowCount)
            {
                Logger.Log.Error(null, "Dimension mismatch");
            }
            int n = a.ColumnCount;
            Vector x = new Vector(n);
            if (a.ColumnCount > a.RowCount) n = a.RowCount;
            for (int i = n - 1; i >= 0; i--)
            {

                double sum = Vector.Range((double[])a.GetRowVector(i), i + 1, n - 1 - i) * Vector.Range((double[])x, i + 1, n - 1 - i);
                x[i] = ((b[i] - sum) / a[i, i]);

                // A zero diagonal gives infinity or NaN; that unknown is set to 0 and solving goes
                // on.
                if (double.IsInfinity(x[i]) || double.IsNaN(x[i]))
                {
                    x[i] = 0;
                }
            }
            return x;
        }

        /// <summary>
        /// Lower triangular counterpart of BackSub, solving from the first row down.
        /// </summary>
        public static Vector ForwardSub(Matrix a, Vector b)
        {
            if (b.Length != a.RowCount)
            {
                Logger.Log.Error(null, "Dimension mismatch");
            }
            int n = a.ColumnCount;
            Vector x = new Vector(n);
            if (a.ColumnCount > a.RowCount) n = a.RowCount;
            for (int i = 0; i < n; i++)
            {
                double sum = Vector.Range((double[])a.GetRowVector(i), 0, i) * Vector.Range((double[])x, 0, i);
                x[i] = ((b[i] - sum) / a[i, i]);

                if (double.IsInfinity(x[i]) || double.IsNaN(x[i]))
                {
                    x[i] = 0;
                }
            }
            return x;
        }

        // General method for calling CholeskySolve
        public static Vector CholeskySolveGen(Matrix a, Vector b)
        {
            if (a.RowCount < a.ColumnCount)
            {
                Logger.Log.Error(null, "Rows must be greater or equal than columns for Cholesky decomposition.");
            }
            Matrix At = Matrix.Transpose(a);
            // Normal equations AᵀA x = Aᵀb; AᵀA is symmetric, as Cholesky needs.
            return CholeskySolve(At * a, At * b);
        }

        public static Vector CholeskySolve(Matrix a, Vector b)
        {
            // Performs Cholesky decompostion and solves a the specified linear system a * x = b.
            Matrix chol = Cholesky(a);
            Matrix cholTransp = Matrix.Transpose(chol);
            // Solves L y = b and then Lᵀ x = y, since A = L Lᵀ.
            Vector tempVector = ForwardSub(chol, b);
            return BackSub(cholTransp, tempVector);
        }

        /// <summary>
        /// Reflection I - 2wwᵀ with w = x/|x|; a zero vector yields the identity.
        /// </summary>
        public static Matrix Householder(Vector x)
        {
            int dim = checked((int)x.Length);
            double norm = Vector.Norm((double[])x);
            Matrix householder = Matrix.Identity(dim);

            if (norm > 0)
            {
                Matrix w = (Matrix)(x / Vector.Norm((double[])x));
                Matrix wt = Matrix.Transpose(w);
                householder -= wt * w * 2;
            }

            return householder;
        }

        /// <summary>
        /// Checks if matrix is positive definite.
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsPositiveDefinite(Matrix m)
        {
            // Cholesky reports through the logger, which throws a JALTETORException.
            try
            {
                // choleksy works exactly for positive definite matrices
                Cholesky(m);
            }
            catch (JALTETORException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Computes the Cholesky factorization of matrix m.
        /// </summary>
        /// <param name="m">Matrix to factorize.</param>
        /// <returns>Lower triangular matrix of cholesky factorization of positive definite matrix m.</returns>
        public static Matrix Cholesky(Matrix m)
        {
            if (m.RowCount != m.ColumnCount)
            {
                Logger.Log.Error(null, "Matrix is not square!");
            }

            int order = m.RowCount; // Represented by letter 'n' on wikipedia

            // Adapted from wikipedia

            Matrix l = new Matrix(order, order);
            for (int i = 0; i < order; i++)
            {
                // diag = m[i,i] minus the squares of the row's earlier factor entries; L[i,i] is
                // its square root.
                double diag = m[i, i];
                for (int k = 0; k < i; k++)
                {
                    double test = l[i, k];
                    diag -= test * test;
                }

                // A value at or below zero means not positive definite; after only logging, Sqrt
                // would give NaN.
                if (diag <= 0)
                {
                    //negative diagonal elements indicate matrix is not positive definite
                    // another indicator is existence of 0 eigenvalue
                    Logger.Log.Error(null, "Matrix is not positive definite!");
                }

                double diagRoot = Math.Sqrt(diag);
                l[i, i] = diagRoot;

                for (int j = i + 1; j < order; j++)
                {
                    double test = m[j, i];
                    for (int k = 0; k < i; k++)
                    {
                        test -= l[j, k] * l[i, k];
                    }
                    // Fills column i below the diagonal, using only the lower triangle of m.
                    l[j, i] = test / diagRoot;
                }
            }

            return l;
        }

        /// <summary>
        /// QR factorizes matrix a into an orthogonal matrix Q and an 
        /// upper triangular matrix R.
        /// <P>
        /// <br>Equivalent to Matlab command: [Q,R]=qr(a)
        /// </summary>
        /// <param name="a">assign</param>
        /// <returns>orthogonal matrix</returns>
        public static Matrix QR(Matrix a)
        {
            // Wide matrices need one reflection fewer than their rows, since the last row has
            // nothing under its diagonal.
            int numCols = a.RowCount < a.ColumnCount ? a.RowCount - 1 : a.ColumnCount;
            int numRows = a.RowCount;

            Matrix qt = Matrix.Identity(numRows);

            for (int i = 0; i < numCols; i++)
            {
                Vector x = a.GetColumnVector(i);
                x = Vector.Range((double[])x, i, checked((int)x.Length - i));
                double normx = Vector.Norm((double[])x);
                // Reflects towards the opposite sign of the leading element to avoid cancellation
                // in x - normx*e1.
                if (x[0] > 0)
                {
                    normx = -normx;
                }
                Vector v = x - normx * Vector.Unit(checked((int)x.Length), 0);
                // Reflection grown to full size, acting only on rows i and below.
                Matrix wnew = Matrix.Expand(Householder(v), i);
                // Reflections are collected as Qᵀ, so Qᵀa = R.
                qt = wnew * qt;
                a = wnew * a;
            }

            return qt;
        }

        //! QR Solver class.
        /*! QR algorithm for solving systems of linear equations.  There are int and double template
        parameters used to specify that the system is an overspecified system (more equations than
        unknowns), which makes it different algorithm. */
        /// <summary>
        /// Solve the linear system Ax = b.  A is an m by n matrix where m > n,
        // and the system is a linear least squares fit, or m == n (A is square matrix)
        // and the system is a exactly determined matrix.
        /// </summary>
        /// <param name="a">Matrix A.</param>
        /// <param name="b">Predecessor vector.</param>
        /// <returns>Vector of unkowns x.</returns>
        public static Vector QRSolve(Matrix a, Vector b)
        {
            Matrix qt = QR(a);
            // Applies Qᵀ to the original a again to get R.
            Matrix r = qt * a;
            return QRSolve(qt, r, b);
        }

        //! QR Solver
        /*! QR algorithm for solving systems of linear equations when Q and R are already known (For
        instance when they have been decomposed...  There are int and double template
        parameters used to specify that the system is an overspecified system (more equations than
        unknowns), which makes it different algorithm.
        @param qt orthogonal matrix Q^T.
        @param r upper triangular matrix R.
        @param b right hand side of the system.
        */
        public static Vector QRSolve(Matrix qt, Matrix r, Vector b)
        {
            // Solves Rx = Qᵀb; for tall systems the extra rows beyond the square part are ignored.
            Vector temp = qt * b;
            return BackSub(r, temp);
        }
    }
}
