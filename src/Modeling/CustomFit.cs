/*
 * Fits one model to one measured data set by letting an optimizer minimize the sum of squared
 * differences between the model's simulation and the measured values. Init must run first: it
 * seeds the optimizer with the model's current parameters and hooks in FitFunction as the target.
 * Run then sets the simulation inputs from the measured data, restarts the optimizer until a run
 * ends well short of its iteration limit, and leaves the model holding the best parameters found.
 */
namespace ValleVik.Modeling
{
    [FitProcess(Name = "Customized fit", Description = "General fit process for models with single input data set", Category = "Custom")]
    public class CustomFit : SingleFitProcess
    {
        [ValueInitialization(Name = "Optimization", Description = "This method is used to fit the data", DefaultValue = true)]
        public Optimization Optimization = new PowellBrent();
        private IModel model;
        [ValueInitialization(Name = "Model", Description = "This model is fitted to data", DefaultValue = false)]
        public IModel Model { get { return model; } set { model = value; } }
        public IFitMetric Metric { get { return SumOfSquaresMetric.SumOfSquares; } }
        public const double Tolerance = 0.000000000000001;

        public override void Init()
        {
            Model.Init();
            Optimization.InitialParams = Model.GetParameters();
            Optimization.Init();
            Optimization.SetTargetFunction(FitFunction);
        }

        bool StableMinimum
        {
            get
            {
                // Stable when the last run used under a quarter of the limit: with
                // MaximumIterations 1000, Iterations must be at most 249.
                return (Optimization.Iterations * 4) < Optimization.MaximumIterations;
            }
        }

        private void HardReset()
        {
            Optimization.Reset(true);
        }

        public override ParameterList Run()
        {
            Model.SetSimulation(MeasuredData.ReferenceValues, MeasuredData.Values.Unit);
            HardReset();
            // Ten iterations before the convergence tolerance is set give the optimizer a starting
            // move.
            Optimization.Iterate(10);
            Optimization.SetRelativeConvergence(Tolerance);
            int counter = 0;
            do
            {
                Optimization.Reset(false);
                Optimization.IterateUntilStop();
                counter++;
            } while (counter < 15 && !StableMinimum);
            // FitFunction leaves the model at the last point it tried, so the minimum is set back
            // on the model before it is returned.
            Model.SetParameters(Optimization.GetMinimum());
            return Model.GetParameters();
        }

        private double FitFunction(double[] p)
        {
            // Called by the optimizer for each trial point, and it changes the model's parameters
            // each time.
            Model.SetParameters((ParameterList)p);
            return Metric.Calculate(Model.Simulate(), MeasuredData.Values);
        }

        public override void Reset()
        {
            Optimization.Reset(false);
            Metric.Reset();
            Model.Reset();
        }
    }
}
