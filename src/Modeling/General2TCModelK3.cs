using ValleVik.Common;

namespace ValleVik.Modeling
{
	/// <summary>
	/// Models a clearance system using a single bolus delta function and 3 clearance constants.
	/// </summary>
	[Model(Name = "2TCM (3 parameters)", Description = "General 2-tissue compartmental model with 3 parameters", Category = "Compartment.Generic")]
	public class General2TCModelK3 : SingleInputCompartmentModel
	{
		#region Parameters

		/// <summary>
		/// The clearance constant for compartment 1.
		/// </summary>
		[Parameter(Name = "K1", DefaultValue = true, Priority = 100)]
		public readonly OptimizationParameter K1 = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitreMinutes, 0, 10);

		/// <summary>
		/// The clearance constant for compartment 2.
		/// </summary>
		[Parameter(Name = "K2", DefaultValue = true, Priority = 10)]
		public readonly OptimizationParameter K2 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);

		/// <summary>
		/// The clearance constant for compartment 3.
		/// </summary>
		[Parameter(Name = "K3", DefaultValue = true, Priority = 1)]
		public readonly OptimizationParameter K3 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);

		/// <summary>
		/// The fractional plasma volume parameter of compartment 1.
		/// </summary>
		[Parameter(Name = "VA", DefaultValue = true, Priority = 0)]
		public readonly OptimizationParameter Va = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitre, 0, 1);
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

		#region Constructors
#pragma warning disable 1591
		public General2TCModelK3()
			: base()
		{

		}
#pragma warning restore 1591
		#endregion

		#region Overrides

		/// <summary>
		/// Sets the simlated time.
		/// </summary>
		/// <param name="s">The data series.</param>
		public override void SetSimulation(ISeries s)
		{
			base.SetSimulation(s);
			// New output series are sized to Samples for each simulation, and Simulate writes into
			// their arrays in place.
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
			// Indexed by sample together with the other arrays, so each must hold at least Samples
			// values.
			double[] interpolatedInput = InterpolatedInput.Values.GetValues();
			double[] halfDeltaTimes = HalfDeltaTimes.GetValues();
			double[] cpCumulative = IntegratedInput.Values.GetValues();

			// Both start at zero, so the input is taken as zero before the first sample.
			double c1Integral = 0;
			double previous = 0;
			// Combined rate of loss from C1.
			double sum = K2.Value + K3.Value;
			
			for (int i = 0; i < Samples; i++)
			{
				double delta = halfDeltaTimes[i];
				// delta = T / 2
				double inputIntegral = cpCumulative[i];

				// C1(t) = integral(K1 * i(t) - (K2 + K3) * C1, 0, t)
				//       = K1 * integral(i(t), 0, t) - (K2 + K3) * integral(C1, 0, t)
				c1[i] = (K1 * inputIntegral - sum * (c1Integral + delta * previous)) / (1 + delta * sum);

				// Trapezoid integral of C1 through this sample, using both the previous and the
				// new C1 value.
				double c1integ = c1Integral + delta * (previous + c1[i]);
				// C2 has no outflow, so it is K3 times the integral of C1.
				c2[i] = K3 * c1integ;

				// These updates must follow the C2 computation. Moving them earlier would add the
				// current C1 into the integral twice.
				previous = c1[i];
				c1Integral = c1integ;
				// Mixes the tissue curve with the input weighted by the volume fraction Va. With
				// Va = 0.05, tissue 10 and input 100, the output is 0.95 * 10 + 0.05 * 100 = 14.5.
				c[i] = (1 - Va) * (c1[i] + c2[i]) + Va * interpolatedInput[i];
			}

			return Result.Values;
		}

		#endregion
	}
}
