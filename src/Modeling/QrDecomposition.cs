/*
 * Factors a matrix with LinearEquations.QR and keeps the transposed orthogonal factor and R for
 * repeated solves.
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public class QrDecomposition
    {
        Matrix qt;
        Matrix r;

        public QrDecomposition(Matrix a)
        {
			qt = LinearEquations.QR(a);
            // R is obtained as Qt times A, the upper-triangular factor.
            r = qt * a;
        }

        public Matrix Qt
        {
            get
            {
                return qt;
            }
        }

        public Matrix R
        {
            get
            {
                return r;
            }
        }

        public Vector Solve(Vector b)
        {
            return LinearEquations.QRSolve(qt, r, b);
        }

    }

}
