using ValleVik.Common;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Models a single input and two compartments using clearance constants and a differential equation.
	/// </summary>
	public class CM2TK3 : SingleInputCompartmentModel
	{		 
		#region Parameters

		/// <summary>
		/// The clearance constant for compartment 1.
		/// </summary>
		[Parameter(Name = "K1", DefaultValue = true, Priority = 100)]
		public readonly OptimizationParameter K1 = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitreMinutes, 0, 1);

		/// <summary>
		/// The clearance constant for compartment 2.
		/// </summary>
		[Parameter(Name = "K2", DefaultValue = true, Priority = 10)]
		public readonly OptimizationParameter K2 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 5);

		/// <summary>
		/// The clearance constant for compartment 3.
		/// </summary>
		[Parameter(Name = "K3", DefaultValue = true, Priority = 1)]
		public readonly OptimizationParameter K3 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 5);
		#endregion

		#region Data

		/// <summary>
		/// The simulated values of compartment 1.
		/// </summary>
		[DataOutput(Name = "C1")]
		public ITimeDataSeries C1;

		/// <summary>
		/// The simulated values of compartment 2.
		/// </summary>
		[DataOutput(Name = "C2")]
		public ITimeDataSeries C2;

	
		#endregion

		#region Overrides

		/// <summary>
		/// Sets the simlated time.
		/// </summary>
		/// <param name="s">The data series.</param>
		public override void SetSimulation(ISeries s)
		{
			base.SetSimulation(s);
			C1 = new TimeDataSeries(new DataSeries(Samples, SimulationUnit), CurrentSimulation as ITimeSeries);
			C2 = new TimeDataSeries(new DataSeries(Samples, SimulationUnit), CurrentSimulation as ITimeSeries);
		}

		/// <summary>
		/// Models the system.
		/// </summary>
		/// <returns>The simulated data series.</returns>
		public override ISeries Simulate()
		{
			double[] c1 = C1.Values.GetValues();
			double[] c2 = C2.Values.GetValues();
			double[] c = Result.Values.GetValues();
			double[] halfDeltaTimes = HalfDeltaTimes.GetValues();
			double[] cpCumulative = IntegratedInput.Values.GetValues();

			// C1 loses tracer at rate K2 + K3.
			double sum = K2.Value + K3.Value;

			// C1 and its integral start at zero, so the input is taken as zero before the first
			// sample.
			double previous = 0;
			double c1Integral = 0;
			for (int i = 0; i < Samples; i++)
			{
				double delta = halfDeltaTimes[i];
				// delta = T / 2
				double inputIntegral = cpCumulative[i];

				// C1(t) = integral(K1 * i(t) - (K2 + K3) * C1, 0, t)
				//       = K1 * integral(i(t), 0, t) - (K2 + K3) * integral(C1, 0, t)
				double integral = c1Integral + delta * previous;
				// Implicit trapezoid step. The running integral of C1 includes delta * (previous +
				// current), and solving for the current value gives the divisor 1 + delta * sum.
				// With K1 = 0.5, sum = 1, delta = 0.5, an input integral of 2 and a zero integral
				// so far, C1 = 1 / 1.5 ≈ 0.667.
				previous = (K1.Value * inputIntegral - sum * integral) / (1 + delta * sum);
				// Completes the trapezoid with the value just computed. It must run after previous
				// is updated.
				c1Integral = integral + delta * previous;
				// C2 only accumulates from C1 at rate K3 and has no outflow.
				double c2Value = K3.Value * c1Integral;

				c1[i] = previous;
				c2[i] = c2Value;
				// The output is C1 + C2, with no blood volume term.
				c[i] = previous + c2Value;
			}

			return Result.Values;
		}

		#endregion
	}
}
