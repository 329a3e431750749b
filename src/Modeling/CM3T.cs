/*
 * Shared base for three-tissue compartment models: it declares the six rate parameters K1 to K6
 * and the output curves C1, C2 and C3, and leaves Simulate to subclasses. SetSimulation must run
 * before a subclass simulates, because it creates the three curves at the simulation's length.
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public abstract class CM3T : SingleInputCompartmentModel
    {
        #region Evolution data

        [DataOutput(Name="C1")]
        public ITimeDataSeries C1 ;

        [DataOutput(Name = "C2")]
        public ITimeDataSeries C2;

        [DataOutput(Name = "C3")]
        public ITimeDataSeries C3;

        #endregion

        #region Parameters

        /// <summary>
        /// K1 differs from K2 to K6 only in its unit and in its last argument, 10.0 against 3.0.
        /// </summary>
        [Parameter(Name = "K1")]
        public readonly OptimizationParameter K1 = new OptimizationParameter(0.5,DataUnit.MillilitresPerMillilitreMinutes, 0.0, 10.0);

        [Parameter(Name = "K2")]
        public readonly OptimizationParameter K2 = new OptimizationParameter(0.5,DataUnit.OnePerMinute, 0.0, 3.0);

        [Parameter(Name = "K3")]
        public readonly OptimizationParameter K3 = new OptimizationParameter(0.5,DataUnit.OnePerMinute, 0.0, 3.0);

        [Parameter(Name = "K4")]
        public readonly OptimizationParameter K4 = new OptimizationParameter(0.5,DataUnit.OnePerMinute, 0.0, 3.0);

        [Parameter(Name = "K5")]
        public readonly OptimizationParameter K5 = new OptimizationParameter(0.5,DataUnit.OnePerMinute, 0.0, 3.0);

        [Parameter(Name = "K6")]
        public readonly OptimizationParameter K6 = new OptimizationParameter(0.5,DataUnit.OnePerMinute, 0.0, 3.0);
        #endregion

        public override void SetSimulation(ISeries s)
        {
            base.SetSimulation(s);

             // The three curves share the current simulation as their time axis; when it isn't an
             // ITimeSeries, the as cast passes null.
             C1 = new TimeDataSeries(new DataSeries(s.Length, SimulationUnit), CurrentSimulation as ITimeSeries);
            C2 = new TimeDataSeries(new DataSeries(s.Length, SimulationUnit), CurrentSimulation as ITimeSeries);
            C3 = new TimeDataSeries(new DataSeries(s.Length, SimulationUnit), CurrentSimulation as ITimeSeries);
        }
    }
}
