/*
 * Computes a one-tissue compartment curve C1 from the integrated input, using an implicit
 * trapezoidal recurrence driven by the rate parameters K1 and K2. SetSimulation sizes C1 to
 * Samples and binds it to the simulation times. Simulate then fills C1 and copies it into the base
 * Result.
 */
using ValleVik;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public class CM1T : SingleInputCompartmentModel
    {
        #region Parameters

        [Parameter(Name = "K1", DefaultValue = true, Priority = 100)]
        public readonly OptimizationParameter K1 = new OptimizationParameter(0.500, DataUnit.MillilitresPerMillilitreMinutes, 0, 10);

        [Parameter(Name = "K2", DefaultValue = true, Priority = 10)]
        public readonly OptimizationParameter K2 = new OptimizationParameter(0.500, DataUnit.OnePerMinute, 0, 5);

        #endregion

        #region Data Output

        [DataOutput(Name = "C1")]
        public ITimeDataSeries C1;

        #endregion

        #region Internal Functions

        public override void SetSimulation(ISeries s)
        {
            base.SetSimulation(s);
            this.C1 = new TimeDataSeries(new DataSeries(Samples, this.SimulationUnit), this.CurrentSimulation as ITimeSeries);
        }
    
        #endregion

        public override ISeries Simulate()
        {
            double[] dt = base.HalfDeltaTimes.GetValues();
            double[] Cp = base.IntegratedInput.Values.GetValues();

            double[] C1_ = this.C1.Values.GetValues();

            double Cp_m1 = 0, C1_m1 = 0, Cpm;

            for (int i = 0; i < this.Samples; ++i)
            {
                double D_t = dt[i];
                double Cp_ = Cp[i];

                // Solves C1 = K1·Cp − K2·∫C1 for C1[i], where Cp is already integrated and Cp_m1
                // carries the running integral of C1, not of the input. On the first sample with
                // K1 = K2 = 0.5, dt = 1 and Cp = 2, this gives 1 / 1.5 ≈ 0.667.
                C1_[i] = (this.K1 * Cp_ - this.K2 * (Cp_m1 + D_t * C1_m1)) / (1 + D_t * this.K2);
                Cpm = Cp_m1 + D_t * (C1_m1 + C1_[i]);
                C1_m1 = C1_[i];
                Cp_m1 = Cpm;
            }

            System.Array.Copy(C1_, base.Result.Values.GetValues(), this.Samples);

            return base.Result.Values;
        }
    }
}
