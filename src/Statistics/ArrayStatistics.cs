/*
 * Computes the sum, mean, variance, deviations and higher moments of one double array. Each is
 * computed on first request and cached in a field that starts as NaN. Mean rests on Sum; Variance,
 * AverageDeviation, Skewness and Kurtosis rest on Mean, and the last two also rest on
 * StandardDeviation.
 */
using System;

namespace ValleVik.Statistics
{
    /// <summary>
    /// Basic statistics of an array of doubles is described by the class ArrayStatistics, instances of which collect these statistics from a single argument.
    /// </summary>
    /// <remarks>
    /// Statistics are evaluated lazily on first access and cached.
    /// </remarks>
    public class ArrayStatistics
    {
        /// <summary>
        /// Keeps a reference to the caller's array, so changing the array after a statistic is
        /// cached leaves that statistic stale.
        /// </summary>
        private readonly double[] x;
        /// <summary>
        /// NaN marks "not yet computed". So a statistic whose result is itself NaN, such as the
        /// variance of a one-element array (0/0), is recomputed on every access.
        /// </summary>
        private double sumX = double.NaN;
        private double sumSqX = double.NaN;
        private double var = double.NaN;
        private double aDev = double.NaN;
        private double skew = double.NaN;
        private double kurt = double.NaN;

        private double max = double.NaN;
        private double min = double.NaN;

        /// <param name="a">The single argument from which the statistics are collected.</param>
        public ArrayStatistics(double[] a)
        {
            this.x = a;
        }

        public double this[int i]
        {
            get { return this.x[i]; }
        }

        public int Length
        {
            get { return this.x.Length; }
        }

        public double SumOfSq
        {
            get
            {
                if (double.IsNaN(sumSqX))
                {
                    this.sumSqX = 0;
                    Array.ForEach(x, xi => { sumSqX += xi * xi; });
                }
                return this.sumSqX;
            }
        }

        public double Sum
        {
            get
            {
                if (double.IsNaN(this.sumX))
                {
                    this.CalculateSum();
                }
                return this.sumX;
            }
        }

        public double Mean
        {
            // An empty array gives 0/0, which is NaN.
            get { return this.Sum / this.Length; }
        }

        public double Variance
        {
            get
            {
                if (double.IsNaN(var))
                {
                    this.var = 0;
                    double m = Mean;
                    Array.ForEach(x, xi =>
                    {
                        double dx = xi - m;
                        var += dx * dx;
                    });
                    // This is the sample variance, divided by n − 1. For {1, 2, 3}, the squared
                    // deviations sum to 2, so the variance is 1.
                    this.var /= (x.Length - 1);
                }
                return this.var;
            }
        }

        public double StandardDeviation
        {
            get { return Math.Sqrt(this.Variance); }
        }

        public double AverageDeviation
        {
            get
            {
                if (double.IsNaN(this.aDev))
                {
                    double m = Mean;
                    this.aDev = 0;
                    Array.ForEach(x, d => { aDev += Math.Abs(d - m); });
                    // This is the mean absolute deviation, divided by n rather than n − 1: for {1,
                    // 2, 3} it is 2/3.
                    this.aDev /= x.Length;
                }
                return this.aDev;
            }
        }

        /// <summary>
        /// This is the mean of the cubed deviations, each scaled by the sample standard deviation,
        /// divided by n.
        /// </summary>
        public double Skewness
        {
            get
            {
                if (double.IsNaN(this.skew))
                {
                    double sd = StandardDeviation;
                    double m = this.Mean;
                    this.skew = 0;
                    Array.ForEach(x, d =>
                    {
                        double tmp = (d - m) / sd;
                        this.skew += tmp * tmp * tmp;
                    });
                    this.skew /= x.Length;
                }
                return this.skew;
            }
        }

        /// <summary>
        /// This is the mean of the fourth powers of those scaled deviations with nothing
        /// subtracted, so a normal sample gives about 3, not 0.
        /// </summary>
        public double Kurtosis
        {
            get
            {
                if (double.IsNaN(this.kurt))
                {
                    double sd = this.StandardDeviation;
                    double m = this.Mean;
                    this.kurt = 0;
                    Array.ForEach(x, d =>
                    {
                        double tmp = (d - m) / sd;
                        tmp *= tmp;
                        kurt += tmp * tmp;
                    });
                    this.kurt /= x.Length;
                }
                return this.kurt;
            }
        }

        /// <summary>
        /// One pass records min and max along with the sum. Min and max start at the extreme double
        /// values, so the first element replaces both.
        /// </summary>
        private void CalculateSum()
        {
            this.sumX = 0;
            this.min = double.MaxValue;
            this.max = double.MinValue;
            for (int i = 0; i < this.Length; i++)
            {
                double d = x[i];
                if (d < min)
                    min = d;
                if (d > max)
                    max = d;
                this.sumX += d;
            }
        }
    }
}
