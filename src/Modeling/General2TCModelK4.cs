using System.Xml.XPath;
using ValleVik.Common;
using ValleVik.Image;
using ValleVik.Data;

namespace ValleVik.Modeling
{
    /// <summary>
    /// General 2-tissue compartmental model with 4 parameters
    /// </summary>
    [Model(
        Name = "2TCM (4 parameters)",
        Description = "General 2-tissue compartmental model with 4 parameters",
        Category = "Compartment.Generic"
        )]
    public class General2TCModelK4 : SingleInputCompartmentModel
    {
        /// <summary>
        /// Three-tissue series used as the engine for this model; Init sets its two extra rate
        /// constants to zero, so only K1 to K4 have any effect.
        /// </summary>
        private CM3TSeries cm3ts = new CM3TSeries();

        [Parameter(Name = "K1", DefaultValue = true)]
        public readonly OptimizationParameter K1
            = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitreMinutes, 0, 10);
        [Parameter(Name = "K2", DefaultValue = true)]
        public readonly OptimizationParameter K2
            = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
        [Parameter(Name = "K3", DefaultValue = true)]
        public readonly OptimizationParameter K3
            = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
        [Parameter(Name = "K4", DefaultValue = true)]
        public readonly OptimizationParameter K4
            = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
        [Parameter(Name = "VA", DefaultValue = true)]
        public readonly OptimizationParameter Va
            = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitre, 0, 1.0);
        [DataOutput(Name = "C1")]
        public ITimeDataSeries C1;
        [DataOutput(Name = "C2")]
        public ITimeDataSeries C2;

        /// <summary>
        /// Passes the simulation to the inner series with this model's simulation unit, so both
        /// work on the same time grid.
        /// </summary>
        public override void SetSimulation(ISeries s)
        {
            base.SetSimulation(s);
            cm3ts.SetSimulation(s, SimulationUnit);
        }

        /// <summary>
        /// Sets the input curve before the inner Init so that Init sees it. K5 and K6 are zeroed
        /// before Init so that Init stores them as zero and Reset keeps the model at two tissues.
        /// </summary>
        public override void Init()
        {
            cm3ts.Ca = Ca;
            cm3ts.K5.Value = 0;
            cm3ts.K6.Value = 0;
            cm3ts.Init();
            // Base initialisation runs last, once the inner series is ready.
            base.Init();
        }

        /// <summary>
        /// Resets the inner series before the base, mirroring the order used in Init.
        /// </summary>
        public override void Reset()
        {
            cm3ts.Reset();
            base.Reset();
        }

        /// <summary>
        /// Copies the current parameter values into the inner series, runs it, then mixes the
        /// tissue and blood signals by Va.
        /// </summary>
        public override ISeries Simulate()
        {
            // These copies must happen before every Simulate, because the optimiser changes K1 to
            // K4 between calls.
            cm3ts.K1.Value = K1;
            cm3ts.K2.Value = K2;
            cm3ts.K3.Value = K3;
            cm3ts.K4.Value = K4;
            cm3ts.Simulate();
            Result = cm3ts.Result;

            //Saving the compartmental concentrations in the model so that the user can get them
            C1 = cm3ts.C1;
            C2 = cm3ts.C2;
            // The C1, C2 and input arrays are indexed by the result index, so they must have at
            // least as many samples as the result.
            double[] c1s = C1.Values.GetValues();
            double[] c2s = C2.Values.GetValues();

            double[] res = Result.Values.GetValues();
            double[] ca = InterpolatedInput.Values.GetValues();
            for (int i = 0; i < res.Length; i++)
            {
                // Example: Va 0.05, C1+C2 = 10 and blood 20 give 0.95*10 + 0.05*20 = 10.5. Va 0
                // gives pure tissue and Va 1 gives pure blood.
                res[i] = (1 - Va) * (c1s[i] + c2s[i])
                        + Va * ca[i];
            }
            return Result.Values;
        }
    }
}
