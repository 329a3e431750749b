using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValleVik.Common;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Searches for a global minimum by running several Powell optimizations from random starting points.
	/// </summary>
	public class GlobalMinimizer : Optimization
	{
		#region Variables

		/// <summary>
		/// After each Step this list is sorted by the function value at each run's minimum, lowest
		/// first, so index 0 is the best run at that sort.
		/// </summary>
		private List<Optimization> powellThreads = new List<Optimization>();
		private const double Tolerance = 0.001;
		private double radius = 1;
		private int optimizers;
		private static readonly ParallelOptions OneAtATime = new ParallelOptions { MaxDegreeOfParallelism = 1 };

		#endregion

		#region Overrides

		/// <summary>
		/// Initializes the optimization.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// There must be at least 3 Powell optimizations so that the list can be split into thirds.
			optimizers = Math.Max(3, InitialParams.Count);
			powellThreads.Clear();
			for (int i = 0; i < optimizers; i++)
			{
				Optimization powell = new PowellBrent();
				powell.InitialParams = GetStartPoint(InitialParams);
				powell.SetTargetFunction(ConstrainedTargetFunction);
				powell.Init();
				powell.SetAbsoluteTolerance(Tolerance);
				powellThreads.Add(powell);
			}
		}

		#region Reset
		
		/// <summary>
		/// Resets the optimization.
		/// </summary>
		/// <param name="resetParams">Resets the parameters to their default values if true. Otherwise the current estimated values will be retained and used as the initial condition for the next optimization.</param>
		public override void Reset(bool resetParams)
		{
			base.Reset(resetParams);
			radius = 1;
		}
 			
		#endregion

		#region Iterate

		/// <summary>
		/// A single step in an iterative minimization.
		/// </summary>
		protected override void Step(double[] oldParams, ref double[] newParams)
		{
				// The runs share this optimizer's target function (one model, one work array), so
				// they run one at a time.
				Parallel.ForEach(powellThreads, OneAtATime, delegate(Optimization o)
				{
					o.Iterate(5);
				});
				// Ascending by AtMinimum, so the first third holds the best runs. That third is
				// kept unchanged and only iterated in the first parallel pass.
				powellThreads.Sort(CompareOptimizations);
				// Integer division. With 4 runs, third = 1: index 0 is kept, index 1 restarts near
				// it, and indices 2 to 3 restart at random. Any remainder always goes to the
				// random group.
				int third = powellThreads.Count / 3;

				for (int j = third; j < 2 * third; j++)
				{
					Optimization o = powellThreads[j];
					// The middle third restarts around the run one third earlier, so each of the
					// best runs gets one local restart within the current radius.
					o.InitialParams = GetStartPoint(powellThreads[j - third], radius);
					o.Init();
				}
				for (int j = 2 * third; j < powellThreads.Count; j++)
				{
					Optimization o = powellThreads[j];
					o.InitialParams = GetStartPoint(InitialParams);
					o.Init();
				}

				// Only the restarted runs iterate again. They are ranked against the kept runs at
				// the next step's sort, not here.
				Parallel.For(third, powellThreads.Count, OneAtATime, delegate(int j) { powellThreads[j].Iterate(20); });

				// The restart neighbourhood halves each step: 1, 0.5, 0.25 and so on. Reset sets
				// it back to 1.
				radius /= 2;

			// Returns the run ranked best by this step's sort, taken before the restarted runs' 20
			// iterations.
			newParams = (double[])powellThreads[0].GetMinimum();
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gets the value of the function at its minimum.
		/// </summary>
		public double AtMinimum
		{
			get
			{
				return ConstrainedTargetFunction((double[])powellThreads[0].GetMinimum());
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of iterations that should be performed in the optimization.
		/// </summary>
		/// <value>The maximum iterations.</value>
		public override int MaximumIterations
		{
			get
			{
				// Fixed at 20. The setter ignores assigned values.
				return 20;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets the minimum of the function.
		/// </summary>
		public double[] Minimum
		{
			get
			{
				return (double[])powellThreads[0].GetMinimum();
			}
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Compares the optimization results.
		/// </summary>
		/// <param name="a">Optimization a.</param>
		/// <param name="b">Optimization b.</param>
		/// <returns>The comparison of the function values at the minima.</returns>
		private static int CompareOptimizations(Optimization a, Optimization b)
		{
			// Orders by value at the minimum, smallest first.
			return a.AtMinimum().CompareTo(b.AtMinimum());
		}

		/// <summary>
		/// Gets the new starting point for a Powell optimization.
		/// </summary>
		/// <param name="o">The old optimization.</param>
		/// <param name="radius">The radius of the search.</param>
		/// <returns>The new starting point.</returns>
		private static ParameterList GetStartPoint(Optimization o, double radius)
		{
			ParameterList newPoint = (ParameterList)o.GetMinimum().Clone();
			for (int i = 0; i < newPoint.Count; i++)
			{
				OptimizationParameter p = newPoint[i];
				double max = p.Maximum;
				if (double.IsInfinity(max))
					max = short.MaxValue;
				double min = p.Minimum;
				if (double.IsInfinity(min))
					min = short.MinValue;
				// The range is the distance to the farther bound, so the offset can pass the
				// nearer bound. For a value of 0.2 in [0, 1] at radius 1, the range is 0.8 and the
				// new value lies in [-0.6, 1.0).
				double range = Math.Max(max - p.Value, p.Value - min);
				p.Value += (r.NextDouble() * 2 - 1) * radius * range;
			}
			return newPoint;
		}

		/// <summary>
		/// Gets the new starting point for a Powell optimization.
		/// </summary>
		/// <param name="p">The old point.</param>
		/// <returns>The new starting point.</returns>
		private static ParameterList GetStartPoint(ParameterList p)
		{
			List<OptimizationParameter> o = new List<OptimizationParameter>();
			for (int i = 0; i < p.Count; i++)
			{
				double max = p[i].Maximum;
				if (double.IsInfinity(max))
					max = short.MaxValue;
				double min = p[i].Minimum;
				if (double.IsInfinity(min))
					min = short.MinValue;
				// Uniform in [min, max) per parameter. Shares the static generator r.
				o.Add(new OptimizationParameter(min + r.NextDouble() * (max - min), min, max));
			}
			return new ParameterList(o);
		}

		private static void PrintPowell(Optimization o, double r)
		{
			Console.WriteLine("Starting powell at ");
			foreach (OptimizationParameter op in o.GetMinimum())
			{
				Console.Write("{0:G2}\t", op);
			}
			Console.WriteLine("(radius = {0:G2})", r);
		}
		private static int CompareResults(Optimization a, Optimization b)
		{
			return a.AtMinimum().CompareTo(b.AtMinimum());
		}


		/// <summary>
		/// The random number generator.
		/// </summary>
		private static System.Random r = new System.Random();

		#endregion
	}
}
