/*
 * Simulates y = Ic + Slp·x, taking x from the current simulation input and writing the results
 * into an array fetched from the model's result values. StraightLine supplies the two parameters,
 * with defaults slope 1 and intercept 0, which give y = x. Its accessors set units on each read:
 * the intercept takes the simulation unit, and the slope takes the simulation unit divided by the
 * input unit.
 */
using System;
using ValleVik.Common;


namespace ValleVik.Modeling
{
    /// <summary>
    /// A linear model
    /// </summary>
    public abstract class LineModel : BaseModel
    {
        public abstract OptimizationParameter Slp
        {
            get;
        }

        public abstract OptimizationParameter Ic
        {
            get;
        }

        public override ValleVik.Common.ISeries Simulate()
        {
            double[] result = ((ValleVik.Common.ISeries)this.Result.Values).GetValues();
            double[] simulatedInput = CurrentSimulation.GetValues();

            // The input must hold at least as many values as the result array, or indexing throws.
            for (int i = 0; i < result.Length; i++)
                result[i] = (double)this.Ic + (double)simulatedInput[i] * (double)this.Slp;

            return this.Result.Values;
        }
    }

    /// <summary>
    /// A straight line, nodels a linear connection between two datasets
    /// (i.e. used for scale transforms between images)
    /// </summary>
    [Model(Name = "Straight line model",
       Description = "Simple linear model: y=kx+b",
       Category = "Graphical")]
    public class StraightLine : LineModel
    {
        public override OptimizationParameter Slp
        {
            get
            {
                // With no current simulation, the slope keeps whatever unit it had before.
                if (CurrentSimulation != null)
                    Slope.Unit = this.SimulationUnit / CurrentSimulation.Unit;
                return Slope;
            }
        }

        public override OptimizationParameter Ic
        {
            get
            {
                Intercept.Unit = this.SimulationUnit;
                return Intercept;
            }
        }

        /// <summary>
        /// Range runs from -Double.MaxValue up to Int32.MaxValue (2147483647) cast to double.
        /// </summary>
        [Parameter(Name = "Slope", Description="Slope",
                DefaultValue = true, Priority = 10)]
        public readonly OptimizationParameter Slope =
            new OptimizationParameter(1.0, DataUnit.None, 
                -Double.MaxValue, (double)Int32.MaxValue);

        [Parameter(Name = "Intercept", Description="Baseline",
                DefaultValue = true, Priority = 1)]
        public readonly OptimizationParameter Intercept =
            new OptimizationParameter(0.0, DataUnit.None, -Double.MaxValue, (double)Int32.MaxValue);
    }
}
