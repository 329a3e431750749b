/*
 * Extends the one-tissue model with a volume fraction Va that mixes the interpolated input into
 * the simulated tissue curve.
 */
using ValleVik;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [Model(
        Name = "1TCM",
        Description = "General 1-tissue compartmental model",
        Category = "Compartment.Generic")]
    public class General1TCModel : CM1T
    {
        #region Parameters

        [Parameter(Name = "VA", DefaultValue = true, Priority = 1)]
        public readonly OptimizationParameter Va = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitre, 0, 1);

        #endregion

        public override ISeries Simulate()
        {
            base.Simulate();

            double[] V = this.Result.Values.GetValues();
            double[] Cp = this.InterpolatedInput.Values.GetValues();

            for (int i = 0; i < V.Length ; ++i)
            {
                // This runs after base.Simulate has filled Result, and Cp needs at least as many
                // values as V. With Va = 0.5, V = 2 and Cp = 4, the output is 3.
                V[i] = (1.0 - this.Va) * V[i] + this.Va * Cp[i];
            }

            return this.Result.Values;
        }
    }
}
