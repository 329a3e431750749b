/*
 * Models data as exp(Amplitude - Kmono*t), with t in minutes, writing one value per simulation
 * time into Result.
 */
using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [Model(Name = "Kmono", Description = "Linearized logarithmic data model", Category = "Graphical")]
    public class Kmono:BaseModel 
    {
        #region Constants
        private const double MaxExp = 500.0;
        private const double MinExp = -100.0;
        #endregion

        #region Static members
        private static readonly double MaxValue = Math.Exp(MaxExp);
        #endregion

        #region Parameters

        [Parameter(Name = "Kmono", Description = "", DefaultValue = true, Priority = 100)]
        public readonly OptimizationParameter KmonoSlope = new OptimizationParameter(1.0, DataUnit.OnePerMinute, 0.0, 10.0);

        [Parameter(Name = "Amplitude", Description = "", DefaultValue = true, Priority = 10)]
        public readonly OptimizationParameter Amplitude = new OptimizationParameter(0.1, DataUnit.Parse("log"), short.MinValue, short.MaxValue);
        #endregion

        #region ISimulationModel Members

        public override ISeries Simulate()
        {
            double[] result = Result.Values.GetValues();
            double[] times = CurrentSimulation.GetValues(TimeUnit.Minute);

            for (int i = 0; i < times.Length; ++i)
            {
                // The exponent is clamped: above 500 the value is fixed at exp(500), and below
                // -100 it is 0. With Amplitude 0.1, Kmono 1.0 and t 2 the exponent is -1.9 and the
                // value about 0.15.
                double e = Amplitude - KmonoSlope * times[i];

                if (e > MaxExp) {e = MaxValue; }
                else if (e < MinExp) { e = 0.0; }
                else { e = Math.Exp(e); }

                result[i] = e;
            }
            return Result.Values;
        }

        #endregion
    }
}
