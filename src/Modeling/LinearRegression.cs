using System;

using ValleVik.Common;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Summary description for LinearRegression.
	/// </summary>
	public static class LinearRegression
	{
		/// <summary>
		/// Returns {slope, slope SE, intercept, intercept SE, r, residual SD}.
		/// </summary>
		public static double[] Pearson(double[] x, double[] y)
		{
			double meanx=0.0, meany=0.0, sx=0.0, sy = 0.0, sumx2=0.0, sumy2=0.0, sxy=0.0, sumx=0.0, sumy=0.0, p=0.0, residualSumOfSquares=0.0, slope, intercept;
			int n;

			if (x == null || y == null)
				throw new JALTETORException("x- and/or y-values was null");

			if (x.Length == 0)
				throw new JALTETORException("x-values length was zero");

			if (x.Length != y.Length)
				throw new JALTETORException("x- and/or y-values length must be the same");

			n = x.Length;

			// Cannot be reached after the length-zero check above.
			if (n < 1)
				return new double[] {double.NaN, double.NaN, 0, 0, 1, 0};

			// Special optimized case with 2 values      
			if (n == 2)
			{
				// Two points fit exactly, so errors are 0 and r is 1.
				double div = (x[1] - x[0]) ;
				if (Math.Abs(div) < 1e-50)
					throw new JALTETORException("Error using 2 datapoints");

				// according to nist
				slope = (y[1] - y[0]) /  div; 
				intercept = y[0] - slope * x[0];
				return new double[] {slope, 0, intercept, 0, 1, 0};
			}

			// straightforward two-pass algorithm
			for (int i = 0; i < n; ++ i)
			{
				sumx += x[i];
				sumy += y[i];
				sumx2 += x[i] * x[i];
				sumy2 += y[i] * y[i];
				sxy += x[i] * y[i];
			}
			// sums of squares
			meanx = sumx / n;
			meany = sumy / n;
			for (int i = 0; i < n; ++ i)
			{
				double v = x[i] - meanx;
				sx += v * v;
				double w = y[i] - meany;
				sy += w * w;
				p += v * w;  // according to nist
			}
           
			// All x equal gives a vertical line: infinite slope, no intercept.
			if (sx < 1e-50)
				return new double[] {double.PositiveInfinity, 0, double.NaN, double.NaN, 1, 0};
			// All y equal gives a flat line at the mean with no error.
			if (sy < 1e-50)
				return new double[] {0.0, 0.0, meany, 0.0, 1,  0.0};
			
			// coefficient of slope = (sum((x(i)-xmean)(y(i)-ymean)))/(sum(x(i)-xmean)^2)
			slope = p / sx;

			// intercept term:Yc(x) = slope*(x-xmean)+ymean

			// copied from Nist.
			intercept = meany - slope * meanx;
			for (int i = 0; i < n; ++ i)
			{
				double v = slope * x[i] + intercept - y[i];
				residualSumOfSquares += v * v;
			}

			double S, Se, Si, r;
			// Uses n - 2 degrees of freedom; the threshold gives exactly 0 for a perfect fit
			// instead of rounding noise.
			if (residualSumOfSquares <= 1e-12)
				S = 0;
			else
				S = Math.Sqrt(residualSumOfSquares / (n - 2)); // according to NIST

			// standard error of the slope
			Se = S / Math.Sqrt(sx);

			// standard error of the intercept
			Si = S * Math.Sqrt(1.0 / n + meanx * meanx / sx);

			// correlation
			r = p / ( Math.Sqrt(sx) * Math.Sqrt(sy) );
            
			return new double[] {slope, Se, intercept, Si, r, S};
		}
	}
}
