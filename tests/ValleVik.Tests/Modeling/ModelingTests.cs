/*
 * Checks the modeling library against cases whose answers are known. It covers compartment models,
 * fit processes, optimizers, metrics, linear solvers, integration and attribute-based component
 * discovery. Data builds a plasma input and noise-free tissue curves from chosen parameters. The
 * fit tests hand those curves back to a fit and expect the same parameters. Models are driven in a
 * fixed order: set Ca, Init, write parameter values, then SetSimulation and Simulate. Fits are
 * driven by assigning the model and data, calling Init, then Run, and calling Reset before the
 * next Run when one fit object is reused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValleVik;
using ValleVik.Common;
using ValleVik.Modeling;
using ValleVik.Modeling.Integrals;
using Xunit;

namespace ValleVik.Tests.Modeling
{
	/// <summary>
	/// Synthetic inputs shared by the fit tests. Every curve is in kBq/ml over minutes, so model
	/// and data units always agree.
	/// </summary>
	static class Data
	{
		/// <summary>
		/// n evenly spaced times starting at zero. For example, Grid(0.1, 601) gives 0, 0.1, …, 60
		/// min.
		/// </summary>
		public static double[] Grid(double step, int n) { return Enumerable.Range(0, n).Select(i => step * i).ToArray(); }

		public static ITimeDataSeries Tac(double[] t, Func<double, double> f)
		{
			// Evaluates f at each time and pairs the results with those times.
			return new TimeDataSeries(new DataSeries(t.Select(f).ToArray(), DataUnit.KiloBecquerelsPerMillilitre), new TimeSeries(t, TimeUnit.Minute));
		}

		// plasma curve with a peak near 1 min and a slow tail
		public static double Plasma(double t) { return 50 * t * Math.Exp(-t) + 5 * Math.Exp(-0.05 * t); }

		/// <summary>
		/// Thirty frame times, 2, 4, …, 60 min. They all lie inside the 0–60 min plasma grid, so no
		/// frame needs the input past its end.
		/// </summary>
		public static readonly double[] Frames = Enumerable.Range(1, 30).Select(i => i * 2.0).ToArray();

		// the tissue curve of model m (Ca set, parameters given) on the frame times
		public static ITimeDataSeries Simulated(SingleInputCompartmentModel m, params double[] p)
		{
			// Ca must be set before Init, and values are written after Init by position. So p
			// follows the model's own parameter order, for example K1, K2, K3, VA for
			// General2TCModelK3.
			m.Ca = Tac(Grid(0.1, 601), Plasma);
			m.Init();
			for (int i = 0; i < p.Length; i++) m.GetParameters()[i].Value = p[i];
			m.SetSimulation(new TimeSeries(Frames, TimeUnit.Minute), DataUnit.KiloBecquerelsPerMillilitre);
			double[] v = m.Simulate().GetValues();
			// Each t passed in is an element of Frames itself, so Array.IndexOf finds it exactly
			// and returns the simulated value at that frame.
			return Tac(Frames, t => v[Array.IndexOf(Frames, t)]);
		}
	}

	public class ModelTests
	{
		static double Value(SingleInputCompartmentModel m, double t, params double[] p)
		{
			// The grid runs 0–400 min in 0.2 min steps with a constant input of 1, so the
			// closed-form step responses below apply.
			m.Ca = Data.Tac(Data.Grid(0.2, 2001), x => 1.0); // unit step input
			m.Init();
			for (int i = 0; i < p.Length; i++) m.GetParameters()[i].Value = p[i];
			// No SetSimulation call is made, so the times come from CurrentSimulation as Init
			// leaves it.
			double[] times = m.CurrentSimulation.GetValues();
			// IndexOf needs t to equal a simulation time exactly; otherwise it returns -1 and the
			// indexing throws.
			return m.Simulate().GetValues()[Array.IndexOf(times, t)];
		}

		[Fact]
		public void CompartmentModelsSimulateAStepInput()
		{
			// 1TCM: K1/K2 (1 - exp(-K2 t)); with VA the blood fraction is mixed in
			double c1 = 0.3 / 0.2 * (1 - Math.Exp(-0.2 * 10));
			// K1 = 0.3 and K2 = 0.2 at t = 10: 1.5 × (1 − e⁻²) ≈ 1.297.
			Assert.Equal(c1, Value(new CM1T(), 10, 0.3, 0.2), 3);
			General1TCModel g1 = new General1TCModel();
			// The third parameter is the blood fraction 0.1. The tissue part is scaled by 0.9 and
			// 0.1 of the unit input is added: 0.9 × 1.297 + 0.1 ≈ 1.267.
			Assert.Equal(0.9 * c1 + 0.1, Value(g1, 10, 0.3, 0.2, 0.1), 3);
			// Index 50 on the 0.2 min grid is t = 10. The unmixed compartment curve is still
			// reachable through C1 after the blood fraction is applied.
			Assert.Equal(c1, g1.C1.Values.GetValues()[50], 3); // C1 stays the compartment curve
			// irreversible 2TCM: C2 = K3 times the integral of C1
			double k = 0.25, ic1 = 0.3 / k * (10 - (1 - Math.Exp(-k * 10)) / k);
			// With k = K2 + K3 = 0.25 at t = 10: C1 = 1.2 × (1 − e⁻²·⁵) ≈ 1.101, ∫C1 ≈ 1.2 × (10 −
			// 3.672) ≈ 7.594, so the total is ≈ 1.101 + 0.05 × 7.594 ≈ 1.481.
			double c2tcm = 0.3 / k * (1 - Math.Exp(-k * 10)) + 0.05 * ic1;
			Assert.Equal(c2tcm, Value(new CM2TK3(), 10, 0.3, 0.2, 0.05), 3);
			Assert.Equal(0.9 * c2tcm + 0.1, Value(new General2TCModelK3(), 10, 0.3, 0.2, 0.05, 0.1), 3);
			// reversible 2TCM and 3TCM series at steady state: K1/K2 (1 + K3/K4 (1 + K5/K6))
			Assert.Equal(3.0, Value(new CM2TK4(), 400, 0.3, 0.2, 0.1, 0.1), 3);
			// At 400 min the reversible curves have levelled off. 1.5 × (1 + 0.1/0.1) = 3.0, and
			// with K5/K6 = 1 as well, 1.5 × (1 + 1 × (1 + 1)) = 4.5.
			Assert.Equal(0.9 * 3.0 + 0.1, Value(new General2TCModelK4(), 400, 0.3, 0.2, 0.1, 0.1, 0.1), 3);
			Assert.Equal(4.5, Value(new CM3TSeries(), 400, 0.3, 0.2, 0.1, 0.1, 0.2, 0.2), 3);
			Assert.Equal(0.9 * 4.5 + 0.1, Value(new General3TCModelSeries(), 400, 0.3, 0.2, 0.1, 0.1, 0.2, 0.2, 0.1), 3);
		}

		[Fact]
		public void TwoTissueModelWithK4StaysTwoTissueAfterReset()
		{
			General2TCModelK4 m = new General2TCModelK4();
			double before = Value(m, 20, 0.3, 0.2, 0.1, 0.1, 0);
			// Reset is followed by writing the same five values again. The K4 model must simulate
			// exactly what it did before the reset, to 12 decimals.
			m.Reset();
			// Zip pairs each parameter with its value in order; the last value sets the blood
			// fraction to zero.
			foreach (var p in m.GetParameters().Zip(new[] { 0.3, 0.2, 0.1, 0.1, 0 })) p.First.Value = p.Second;
			// Index 100 is t = 20 on the 0.2 min grid used by Value.
			Assert.Equal(before, m.Simulate().GetValues()[100], 12);
		}

		[Fact]
		public void LineAndKmonoModelsSimulate()
		{
			StraightLine line = new StraightLine();
			line.SetSimulation(new DataSeries(new[] { 1.0, 2.0 }, DataUnit.Gram), DataUnit.KiloBecquerelsPerMillilitre);
			line.Slope.Value = 2;
			line.Intercept.Value = 1;
			// The x values 1 and 2 give 2 × 1 + 1 = 3 and 2 × 2 + 1 = 5.
			Assert.Equal(new[] { 3.0, 5.0 }, line.Simulate().GetValues());
			// The slope unit is the data unit divided by the x unit.
			Assert.Equal("kBq/(ml*g)", line.Slp.Unit.UnitString);

			Kmono kmono = new Kmono();
			kmono.SetSimulation(new TimeSeries(new[] { 60.0, 120.0 }, TimeUnit.Second), DataUnit.KiloBecquerelsPerMillilitre);
			kmono.Amplitude.Value = 2;
			kmono.KmonoSlope.Value = 0.5;
			// The expected e matches exp(Amplitude − slope · t) with t in minutes. The 120 s time
			// is 2 min, so exp(2 − 0.5 × 2) = e.
			Assert.Equal(Math.Exp(1.0), kmono.Simulate().GetValues()[1], 12);
		}
	}

	public class FitTests
	{
		[Fact]
		public void CustomFitFindsTheSimulatedParameters()
		{
			ITimeDataSeries tissue = Data.Simulated(new General2TCModelK3(), 0.3, 0.2, 0.05, 0.05);
			// The model gets the same 0.1 min plasma grid the tissue was simulated from, so a
			// noise-free optimum sits exactly at the true values.
			General2TCModelK3 model = new General2TCModelK3 { Ca = Data.Tac(Data.Grid(0.1, 601), Data.Plasma) };
			CustomFit fit = new CustomFit { Model = model, MeasuredData = tissue };
			fit.Init();
			// Run returns the fitted values in parameter order: K1, K2, K3, VA.
			double[] p = (double[])fit.Run();
			Assert.Equal(new[] { 0.3, 0.2, 0.05, 0.05 }, p.Select(v => Math.Round(v, 3)));

			// CompartmentModelFit wraps a compartment model directly. Its data comes from a
			// separate 1TCM run with the same plasma, so the residual STD is near zero.
			CompartmentModelFit cmf = new CompartmentModelFit { CompartmentModel = new General1TCModel { Ca = model.Ca }, MeasuredData = Data.Simulated(new General1TCModel(), 0.3, 0.2, 0.05) };
			cmf.Init();
			Assert.Equal(new[] { 0.3, 0.2, 0.05 }, ((double[])cmf.Run()).Select(v => Math.Round(v, 3)));
			Assert.True(cmf.STD < 1e-3);
		}

		[Fact]
		public void CustomFitWithGlobalMinimizer()
		{
			ITimeDataSeries tissue = Data.Simulated(new General1TCModel(), 0.3, 0.2, 0.05);
			// the runs stop at an absolute tolerance of 0.001 in the sum of squares; the starts are random,
			// so a fit may stop in a local minimum now and then: one of three fits must find the parameters
			Assert.Contains(true, Enumerable.Range(0, 3).Select(_ =>
			{
				CustomFit fit = new CustomFit { Model = new General1TCModel { Ca = Data.Tac(Data.Grid(0.1, 601), Data.Plasma) }, Optimization = new GlobalMinimizer(), MeasuredData = tissue };
				fit.Init();
				// A run counts as successful only if all three fitted values lie within 0.01 of K1
				// = 0.3, K2 = 0.2 and VA = 0.05.
				return ((double[])fit.Run()).Zip(new[] { 0.3, 0.2, 0.05 }).All(p => Math.Abs(p.First - p.Second) <= 0.01);
			}));
		}

		[Fact]
		public void FitLoopAsParametricImageRunsEachVoxelFromTheSameStart()
		{
			// as ixrono does per voxel: one Init, then fill MeasuredData in place, Run, read, Reset
			General2TCModelK4 model = new General2TCModelK4 { Ca = Data.Tac(Data.Grid(0.1, 601), Data.Plasma) };
			// The blood fraction is hidden and set to 0, so only K1–K4 are fitted. Hiding it must
			// come before fit.Init.
			model.Va.Hidden = true;
			model.Va.Value = 0;
			// The zero-valued curve only fixes the frame times and array length that the voxel
			// values are later copied into.
			CustomFit fit = new CustomFit { Model = model, MeasuredData = Data.Tac(Data.Frames, t => 0) };
			fit.Init();
			foreach (double k1 in new[] { 0.3, 0.2 })
			{
				double[] voxel = Data.Simulated(new General2TCModelK4(), k1, 0.2, 0.05, 0.02, 0).Values.GetValues();
				// Each voxel is written into the array returned by MeasuredData.Values.GetValues.
				// Init is not called again between voxels.
				Array.Copy(voxel, fit.MeasuredData.Values.GetValues(), voxel.Length);
				ParameterList ret = fit.Run();
				// ret[0] is K1, which differs between the two voxels, so a leftover from the
				// previous voxel would show up here.
				Assert.Equal(k1, ret[0].Value, 2);
				// Reset sends the optimizer back to the start values before the next voxel.
				fit.Reset();
			}
		}

		[Fact]
		public void KmonoFitGivesRateAndAmplitudeWithUnits()
		{
			// ln C = 2 − 0.1 t, so the rate is 0.1 per minute and the amplitude is 2 on the log
			// scale.
			KmonoFit fit = new KmonoFit { MeasuredData = Data.Tac(Data.Frames, t => Math.Exp(2 - 0.1 * t)) };
			fit.Init();
			ParameterList p = fit.Run();
			Assert.Equal(0.1, p[0].Value, 4);
			Assert.Equal(2.0, p[1].Value, 3);
			// The rate unit is the log of the data unit per time unit.
			Assert.Equal("ln[kBq/ml]/min", fit.Model.KmonoSlope.Unit.UnitString);
		}

		static LinearRegressionFit Line(double[] x, double[] y)
		{
			// y is passed first in kBq/ml and x second in grams. Init must run before the caller
			// calls Run.
			LinearRegressionFit fit = new LinearRegressionFit { MeasuredData = new Plot(new DataSeries(y, DataUnit.KiloBecquerelsPerMillilitre), new DataSeries(x, DataUnit.Gram)) };
			fit.Init();
			return fit;
		}

		[Fact]
		public void LinearRegressionFitsALine()
		{
			// y = 3x + 2. The slope 3 is p[0] and the intercept 2 is p[1]; R² is 1 for an exact
			// line.
			LinearRegressionFit fit = Line(new[] { 1.0, 2, 3, 4 }, new[] { 5.0, 8, 11, 14 });
			ParameterList p = fit.Run();
			Assert.Equal(3.0, p[0].Value, 12);
			Assert.Equal(2.0, p[1].Value, 12);
			Assert.Equal(1.0, fit.R2.Value, 12);
		}

		[Fact]
		public void LinearRegressionWithOneParameterFixed()
		{
			// y = 2x + 1 with the intercept fixed at its true value 1, so the slope must come out
			// as 2.
			LinearRegressionFit fit = Line(new[] { 1.0, 2, 3 }, new[] { 3.0, 5, 7 });
			fit.Model.Ic.Value = 1;
			fit.Model.Ic.Hidden = true;
			Assert.Equal(2.0, fit.Run()[0].Value, 12);
			// A second Run gives the same slope, so fixing the intercept does not change the
			// stored data between runs.
			Assert.Equal(2.0, fit.Run()[0].Value, 12); // the measured data is left as it was

			fit = Line(new[] { 1.0, 2, 3 }, new[] { 3.0, 5, 7 });
			fit.Model.Slp.Value = 1;
			fit.Model.Slp.Hidden = true;
			// With the slope fixed at 1, y − x is 2, 3, 4, whose mean 3 is the fitted intercept
			// p[1].
			Assert.Equal(3.0, fit.Run()[1].Value, 12);
		}

		[Fact]
		public void PatlakAndLoganGiveKiAndDistributionVolume()
		{
			ITimeDataSeries plasma = Data.Tac(Data.Grid(0.1, 601), Data.Plasma);
			PatlakFit patlak = new PatlakFit { Plasma = plasma, Tissue = Data.Simulated(new General2TCModelK3(), 0.3, 0.2, 0.05, 0) };
			patlak.Init();
			// Ki = K1·K3/(K2 + K3) = 0.3 × 0.05 / 0.25 = 0.06, with the blood fraction 0 in the
			// simulated tissue.
			Assert.Equal(0.3 * 0.05 / 0.25, patlak.Run()[0].Value, 3);
			Assert.True(patlak.R.Value > 0.99);

			// The distribution volume of a 1TCM is K1/K2 = 1.5; only one decimal is checked.
			LoganFit logan = new LoganFit { Plasma = plasma, Tissue = Data.Simulated(new General1TCModel(), 0.3, 0.2, 0) };
			logan.Init();
			Assert.Equal(1.5, logan.Run()[0].Value, 1);
		}

		[Fact]
		public void PatlakAndLoganWithFixedInterceptFitTheSlope()
		{
			ITimeDataSeries plasma = Data.Tac(Data.Grid(0.1, 601), Data.Plasma), tissue = Data.Simulated(new General1TCModel(), 0.3, 0.2, 0);
			double[] px = null;
			foreach (PatlakLoganBase fit in new PatlakLoganBase[] { new PatlakFit(), new LoganFit() })
			{
				fit.UseFixedIntercept = true;
				fit.Plasma = plasma;
				fit.Tissue = tissue;
				fit.Init();
				ParameterList p = fit.Run();
				double[] x = fit.Theta.GetValues(), y = fit.Dv.GetValues();
				Assert.Equal(0.0, p[1].Value);
				// With the intercept fixed at 0, least squares through the origin gives slope =
				// x·y / x·x over the Theta and Dv arrays.
				Assert.Equal(Vector.Dot(x, y) / Vector.Dot(x, x), p[0].Value, 9);
				// every point, the last too, is raw: x is the plasma integral, Patlak's y the tissue
				if (px == null) Assert.Equal(tissue.Values.GetValues(), y);
				// Both fits get the same plasma, so Logan's Theta must equal Patlak's Theta point
				// for point.
				Assert.Equal(px ?? x, x);
				px = x;
			}
		}

		[Fact]
		public void LoganWithReferenceRegionGivesDistributionVolumeRatio()
		{
			// reference K1/k2' = 3 with k2' = 0.1, target K1/K2 = 4.5: DVR 1.5
			LoganFit logan = new LoganFit { UseK2 = true, K2 = 0.1, Plasma = Data.Simulated(new General1TCModel(), 0.3, 0.1, 0), Tissue = Data.Simulated(new General1TCModel(), 0.45, 0.1, 0) };
			// With UseK2, Plasma holds the reference tissue curve and K2 its outflow rate.
			logan.Init();
			Assert.Equal(1.5, logan.Run()[0].Value, 1);
		}

		[Fact]
		public void FurIndexFromPlasmaAndTissue()
		{
			FUR fur = new FUR();
			fur.FurPlot.Plasma = Data.Tac(Data.Grid(1, 61), t => 1.0);
			fur.FurPlot.Tissue = Data.Tac(new[] { 10.0, 20, 30, 40 }, t => 5.0);
			fur.Init();
			// Run returns an empty list; the results are read from FurPlot afterwards.
			Assert.Empty(fur.Run());
			// mean tissue 5 over 10-40 min, plasma integral 25 at the mid time
			Assert.Equal(0.2, fur.FurPlot.Fur.Value, 9);
			// The plasma is 1 on 0–60 min and the tissue is 5 at 10–40 min, giving Fur = 5/25 =
			// 0.2.
			Assert.Equal(20.0, fur.FurPlot.MR.Value, 9);
		}
	}

	public class OptimizationTests
	{
		/// <summary>
		/// A separable quadratic with its minimum 0 at (1.234, −0.5). The factor 10 makes its
		/// contours elongated.
		/// </summary>
		static double Bowl(double[] p) { return (p[0] - 1.234) * (p[0] - 1.234) + 10 * (p[1] + 0.5) * (p[1] + 0.5); }

		/// <summary>
		/// InitialParams must be set before Init, and the target function is given after it.
		/// </summary>
		static Optimization Start(Optimization o, RealFunction f, ParameterList start)
		{
			o.InitialParams = start;
			o.Init();
			o.SetTargetFunction(f);
			return o;
		}

		[Theory]
		[InlineData(typeof(PowellBrent))]
		[InlineData(typeof(NelderMead))]
		[InlineData(typeof(GlobalMinimizer))]
		public void OptimizersFindTheMinimum(Type type)
		{
			ParameterList start = new ParameterList(new[] { new OptimizationParameter(0, -5, 5), new OptimizationParameter(0, -5, 5) });
			// Both parameters start at 0 inside bounds −5 to 5, which contain the minimum.
			Optimization o = Start((Optimization)Activator.CreateInstance(type), Bowl, start);
			int events = 0;
			o.IterationNotify += (s, e) => events++;
			// Nelder-Mead gets 200 iterations, the other two methods 10.
			o.Iterate(type == typeof(NelderMead) ? 200 : 10);
			double[] m = (double[])o.GetMinimum();
			Assert.Equal(1.234, m[0], 3);
			Assert.Equal(-0.5, m[1], 3);
			Assert.Equal(Bowl(m), o.AtMinimum(), 12);
			// IterationNotify fires once per counted iteration.
			Assert.Equal(o.Iterations, events);
		}

		[Fact] // three correlated parameters: with its direction set kept whole, Powell ends a quadratic in a few sweeps
		public void PowellEndsAQuadraticInFewSweeps()
		{
			ParameterList start = new ParameterList(new[] { new OptimizationParameter(-1, -50, 50), new OptimizationParameter(-1, -50, 50), new OptimizationParameter(-1, -50, 50) });
			// All three squared terms vanish at (1, 1, 1): 1 + 1 + 1 − 3 = 0, 1 − 1 = 0, 1 − 2 + 1
			// = 0. That point is the unique minimum.
			Optimization o = Start(new PowellBrent(), p => Math.Pow(p[0] + p[1] + p[2] - 3, 2) + 10 * Math.Pow(p[0] - p[1], 2) + 100 * Math.Pow(p[1] - 2 * p[2] + 1, 2), start);
			o.Iterate(6);
			// After six sweeps the result must match to 6 decimals.
			Assert.Equal(new[] { 1.0, 1, 1 }, ((double[])o.GetMinimum()).Select(v => Math.Round(v, 6)));
		}

		[Fact]
		public void GlobalMinimizerInitTwiceKeepsItsRuns()
		{
			ParameterList start = new ParameterList(new[] { new OptimizationParameter(0, -5, 5), new OptimizationParameter(0, -5, 5) });
			// Both optimizers start identically. One is then initialised nine more times.
			Optimization once = Start(new GlobalMinimizer(), Bowl, start), often = Start(new GlobalMinimizer(), Bowl, start);
			for (int i = 0; i < 9; i++) often.Init();
			once.Iterate(1);
			often.Iterate(1);
			// Repeated Init must not multiply the work of one iteration; three times the
			// single-Init call count is the allowed ceiling.
			Assert.InRange(often.FunctionCalls, 1, 3 * once.FunctionCalls);
		}

		[Fact]
		public void BoundsHoldAndStopsEndTheRun()
		{
			// minimum at 1.234 but the ceiling is 1
			ParameterList start = new ParameterList(new[] { new OptimizationParameter(0, 0, 1), new OptimizationParameter(0, -5, 5) });
			// The first parameter's upper bound 1 lies below the true minimum 1.234.
			Optimization o = Start(new PowellBrent(), Bowl, start);
			// No tolerance stop is set yet, so the run ends only on the iteration limit and
			// reports Abort.
			Assert.Equal(OptimizationStatus.Abort, o.IterateUntilStop());
			Assert.Equal(o.MaximumIterations, o.Iterations);
			// The bound holds: the first coordinate ends at the ceiling 1.
			Assert.Equal(1.0, ((double[])o.GetMinimum())[0], 3);

			o.Reset();
			// An absolute tolerance of 1 is loose enough that the next run ends by MinimumFound.
			o.SetAbsoluteTolerance(1);
			Assert.Equal(OptimizationStatus.MinimumFound, o.IterateUntilStop());
			// The clone's counters start from the values the clone was made with. Iterating it to
			// MaximumIterations aborts.
			Optimization c = (Optimization)o.Clone(); // its own stops and bounds, on its own counters
			Assert.Equal(OptimizationStatus.Abort, c.Iterate(c.MaximumIterations));
			// Clearing the clone's stops leaves the original's stop list non-empty.
			c.ClearStops();
			Assert.NotEmpty(o.GetStops());
		}

		[Fact]
		public void BoundsApplyToTheirOwnParameterWhenOneIsHidden()
		{
			// The hidden parameter comes first, so bounds must follow parameters by identity and
			// not by position among the free ones.
			OptimizationParameter hidden = new OptimizationParameter(2, 0, 10) { Hidden = true };
			ParameterList start = new ParameterList(new[] { hidden, new OptimizationParameter(0.5, 0, 1) });
			double[] seen = null;
			Optimization o = Start(new PowellBrent(), p => { seen = (double[])p.Clone(); return (p[1] - 0.3) * (p[1] - 0.3); }, start);
			o.Iterate(5);
			Assert.Equal(0.3, ((double[])o.GetMinimum())[1], 3);
			// The target still receives the hidden parameter at its start value 2, while only the
			// second parameter moves to 0.3.
			Assert.Equal(2.0, seen[0]);
		}

		[Fact]
		public void BrentLineSearch()
		{
			double a, b, c, fa, fb, fc, x;
			// A parabola with minimum value 1 at t = 2, outside the starting interval −0.5 to 0.5.
			SingleValueFunction f = t => (t - 2) * (t - 2) + 1;
			Brent.Bracket(-0.5, 0.5, f, out a, out b, out c, out fa, out fb, out fc);
			Assert.True(fb <= fa && fb <= fc);
			// Bracket must return a triple with b lowest, which Minimize refines to the value 1
			// and x = 2.
			Assert.Equal(1.0, Brent.Minimize(a, b, c, 1e-6, f, out x), 9);
			// A constant function has no bracket. The Task.Wait of 5000 ms returns false if
			// Bracket does not return in time.
			Assert.Equal(2.0, x, 4);
			// a flat function never brackets; the search still ends
			Assert.True(Task.Run(() => Brent.Bracket(-0.5, 0.5, t => double.MaxValue, out a, out b, out c, out fa, out fb, out fc)).Wait(5000));
		}
	}

	public class MetricTests
	{
		[Fact]
		public void MetricsOfTwoSeries()
		{
			double[] a = { 1, 4 }, b = { 3, 1 };
			// The differences are −2 and 3: squares 4 + 9 = 13, absolute values 2 + 3 = 5, largest
			// 3.
			Assert.Equal(13.0, SumOfSquaresMetric.SumOfSquares.Calculate(new DataSeries(a), new DataSeries(b)));
			Assert.Equal(Math.Sqrt(13), EuclideanMetric.Euclidean.Calculate(a, b));
			Assert.Equal(5.0, ManhattanMetric.Manhattan.Calculate(a, b));
			// MSE and STD are read from the same static Manhattan instance right after its
			// Calculate call.
			Assert.Equal(2.5, ManhattanMetric.Manhattan.MSE);
			Assert.Equal(Math.Sqrt(2.5), ManhattanMetric.Manhattan.STD);
			Assert.Equal(3.0, MaximumMetric.Maximum.Calculate(a, b));
			// The mean of a is 2.5, so the total sum of squares is 2.25 + 2.25 = 4.5 and R² = 1 −
			// 13/4.5.
			Assert.Equal(1 - 13 / 4.5, RSquared.R2.Calculate(a, b), 12);
			WeightedSumOfSquaresMetric w = new WeightedSumOfSquaresMetric { Weights = new[] { 1.0, 2.0 } };
			// Weights 1 and 2 give 1 × 4 + 2 × 9 = 22. The MSE 22/3 divides by the weight total 3.
			Assert.Equal(22.0, w.Calculate(a, b));
			Assert.Equal(22.0 / 3, w.MSE, 12);
		}
	}

	public class LinearAlgebraTests
	{
		[Fact]
		public void SolversGiveTheKnownSolution()
		{
			// 4x + y = 9, x + 3y = 5: x = 2, y = 1
			Matrix a = Matrix.CreateFromRows(new[] { 4.0, 1 }, new[] { 1.0, 3 });
			// 4·2 + 1 = 9 and 2 + 3·1 = 5; each of the four solvers must give (2, 1).
			Vector b = new[] { 9.0, 5 };
			foreach (Vector x in new[] { LinearEquations.GaussJordan(a, b), LinearEquations.CholeskySolve(a, b), LinearEquations.QRSolve(a, b), new QrDecomposition(a).Solve(b) })
			{
				Assert.Equal(2.0, x[0], 9);
				Assert.Equal(1.0, x[1], 9);
			}
			// a first column nearly along the first axis: the reflection keeps its precision
			Matrix near = Matrix.CreateFromRows(new[] { 1.0, 1 }, new[] { 1e-8, 2 });
			// Rows x + y = 2 and 1e-8·x + 2y = 2 + 1e-8 are solved by x = y = 1; the result is
			// checked to 12 decimals.
			Vector q = LinearEquations.QRSolve(near, new[] { 2.0, 2 + 1e-8 });
			Assert.Equal(1.0, q[0], 12);
			Assert.Equal(1.0, q[1], 12);
			Assert.True(LinearEquations.IsPositiveDefinite(a));
			// [[1,2],[2,1]] has eigenvalues 3 and −1, so it is not positive definite.
			Assert.False(LinearEquations.IsPositiveDefinite(Matrix.CreateFromRows(new[] { 1.0, 2 }, new[] { 2.0, 1 })));
		}

		[Fact]
		public void LineFitsOfKnownPoints()
		{
			double[] x = { 0, 1, 2, 3 }, y = { 1, 3, 5, 7 };
			double[] r = LinearRegression.Pearson(x, y);
			// y = 2x + 1 exactly, so after rounding the six results hold only 2, 1, 1 and zeros.
			Assert.Equal(new[] { 2.0, 0, 1, 0, 1, 0 }, r.Select(v => Math.Round(v, 9)));

			double ic, slope, ssd;
			// The perpendicular fit also recovers slope 2 and intercept 1 on points lying exactly
			// on the line.
			Assert.True(LinearLeastSquares.LlsqPerp(x, y, out slope, out ic, out ssd));
			Assert.Equal(2.0, slope, 9);
			Assert.Equal(1.0, ic, 9);

			double[] w = { 1, 1, 1, 1 }, ow, cx, cy;
			double nwss, sic, sslope;
			// Unit weights on both x and y, with 1e-10 as the convergence limit.
			LinearLeastSquares.Calculate(x, y, w, w, 1e-10, out ow, out ic, out slope, out nwss, out sic, out sslope, out cx, out cy);
			Assert.Equal(2.0, slope, 6);
			Assert.Equal(1.0, ic, 6);

			double[] x2 = { -1, 1, -1, 1 }, y2 = { -1, 1, 1, -1 }, wx = { 4, 4, 1, 1 }, wy = { 2, 2, 1, 1 };
			LinearLeastSquares.Calculate(x2, y2, wx, wy, 1e-10, out ow, out ic, out slope, out nwss, out sic, out sslope, out cx, out cy);
			Assert.Equal(1.0, slope, 6); // d is 0 on the first pass: the slope solves e*m + c = 0
		}

		[Fact]
		public void PearsonRefusesBadInput()
		{
			// Mismatched lengths and empty arrays both throw.
			Assert.Throws<JALTETORException>(() => LinearRegression.Pearson(new[] { 1.0 }, new[] { 1.0, 2 }));
			Assert.Throws<JALTETORException>(() => LinearRegression.Pearson(new double[0], new double[0]));
		}
	}

	public class IntegralTests
	{
		[Fact]
		public void IntegralsAndInterpolationOfALine()
		{
			// y = 2t: the trapezoid integral is t²
			double[] t = { 1, 2, 3, 4 }, y = { 2, 4, 6, 8 };
			// The integral starts from zero at time zero. (0 + 2)/2 × 1 = 1, then 1 + (2 + 4)/2 =
			// 4, and so on.
			Assert.Equal(new[] { 1.0, 4, 9, 16 }, LinearIntegration.Integrate(t, y));
			ITimeDataSeries i = LinearIntegration.Integrate(new TimeDataSeries(new DataSeries(new[] { 1.0, 1 }), new TimeSeries(new[] { 60.0, 120 }, TimeUnit.Second)), TimeUnit.Minute);
			// 60 and 120 s become 1 and 2 min. The ramp from zero gives 0.5, then 0.5 + 1 = 1.5.
			Assert.Equal(new[] { 0.5, 1.5 }, i.Values.GetValues());

			double[] ny, i1, i2;
			LinearInterpolation.Interpolate(t, y, new[] { 1.5, 2.5 }, out ny, out i1, out i2);
			Assert.Equal(new[] { 3.0, 5.0 }, ny);
			// The integrals at the query times are 1.5² and 2.5², the same t² rule.
			Assert.Equal(new[] { 2.25, 6.25 }, i1);
			Assert.Equal(5.0, ModelUtils.Interpolate(t, y, 2.5));
			// Unit spacing gives half-differences of 0.5 at every point.
			Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5 }, ModelUtils.HalfTimeDifs(new TimeSeries(t, TimeUnit.Minute)).GetValues());
			Assert.Equal("kBq*min/ml", ModelUtils.CalcRefIntegral(Data.Tac(t, x => x), DataUnit.KiloBecquerelsPerMillilitre).Values.Unit.UnitString);

			double[] ie, iie;
			LinearIntegration.IntegrateToFrameMidTimes(new[] { 0.0, 1 }, new[] { 1.0, 2 }, new[] { 1.0, 1 }, out ie, out iie);
			// 0.25 is the triangle under a ramp from 0 at time zero to 1 at the first mid time
			// 0.5.
			Assert.Equal(new[] { 0.25, 1.5 }, ie); // the rate ramps from zero at time zero
		}

		[Fact] // one query past several frames: each adds its own area, the gap 2-3 the mean of its neighbours, the last frame once
		public void FrameIntegralsPastSeveralFrames()
		{
			StartEndTimeSeries frames = new StartEndTimeSeries(new[] { 0.0, 1, 3 }, new[] { 1.0, 2, 4 }, TimeUnit.Second);
			ITimeDataSeries i = LinearIntegration.IntegrateFrames(frames, new DataSeries(new[] { 1.0, 2, 3 }), new TimeSeries(new[] { 4.0, 5 }, TimeUnit.Second));
			// Frame areas 1 + 2 + 3 = 6, plus the gap (2 + 3)/2 = 2.5, gives 8.5 at both query
			// times past the last frame.
			Assert.Equal(new[] { 8.5, 8.5 }, i.Values.GetValues());
		}

		[Fact]
		public void SlowFourierTransformRoundTrip()
		{
			double[] h = { 1, 2, 3 };
			LinearIntegration.Complex[] f = LinearIntegration.SlowFourierTransform(h);
			// The zero-frequency term is the sum 1 + 2 + 3.
			Assert.Equal(6.0, f[0].Real, 12);
			LinearIntegration.Complex[] back = LinearIntegration.SlowInverseFourierTransform(f);
			Assert.Equal(h, back.Select(c => Math.Round(c.Real, 9)));
		}
	}

	public class ComponentInfoTests
	{
		static Type ByName(Type baseType, Type attribute, string name)
		{
			// Expects exactly one derived type whose attribute carries the given name; Single
			// throws otherwise.
			return ComponentInfo.GetDerived(baseType).Single(t => t.GetCustomAttributes(attribute, false).Cast<ModelingAttribute>().Any(a => a.Name == name));
		}

		[Fact]
		public void ComponentsFoundByAttributeName()
		{
			Assert.Equal(typeof(General1TCModel), ByName(typeof(IModel), typeof(ModelAttribute), "1TCM"));
			Assert.Equal(typeof(CustomFit), ByName(typeof(IFitProcess), typeof(FitProcessAttribute), "Customized fit"));
			Assert.Equal(typeof(NelderMead), ByName(typeof(Optimization), typeof(OptimizationAttribute), "Nelder-Mead"));

			CustomFit fit = new CustomFit { Model = new General1TCModel() };
			ComponentInfo.InfoTree<ModelingAttribute> tree = ComponentInfo.GetInfoTree(fit);
			ComponentInfo.InfoTree<ModelingAttribute> model = tree.Single(n => n.Name == "Model");
			OptimizationParameter k1 = (OptimizationParameter)model.Single(n => n.Name == "K1").Value;
			Assert.Same(((General1TCModel)fit.Model).K1, k1);
			// Setting a node's Value writes through to the fit, replacing its model.
			model.Value = new General2TCModelK3();
			Assert.IsType<General2TCModelK3>(fit.Model);
			// The node then lists the new model's parameters, such as K3.
			Assert.Contains(model, n => n.Name == "K3");
		}
	}
}
