/*
 * Fits a straight line, slope times reference value plus intercept, to measured values by least
 * squares. Run picks one of three paths depending on which of the model's two parameters is marked
 * hidden, and writes the fitted values into Model. It then simulates the model on the same
 * reference axis and derives R from the simulated and measured values. MSE is set only on the path
 * that fits both parameters.
 */
using System;
using ValleVik.Common;
using ValleVik.Statistics;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Curve fitting using a straight line.
    /// </summary>
    [FitProcess(Name = "Linear regression", Description = "Straight line least square fitting", Category = "Graphical")]
    public class LinearRegressionFit : SingleFitProcess
    {
        /// <summary>
        /// The Line model.
        /// </summary>
        [ValueInitialization(Name = "Model", DefaultValue = true, Priority = 100)]
        public LineModel Model = new StraightLine();

        /// <summary>
        /// The MSE of the fitting.
        /// </summary>
        [ValueOutput(Name = "MSE", Description = "Mean squared error", Priority = 10)]
        public readonly DataQuantity MSE = new DataQuantity(1, DataUnit.None);

        /// <summary>
        /// This is the backing value for R2, but it holds R, the square root of R squared.
        /// </summary>
        private readonly DataQuantity r = new DataQuantity(1, DataUnit.None);

        /// <summary>
        /// The Pearson R (correlation coefficient).
        /// </summary>
        [ValueOutput(Name = "R", Description = "R correlation", Priority = 1)]
        public DataQuantity R2
        {
            get
            {
                return r;
            }
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            Model.Init();
        }

        /// <summary>
        /// Reset the process.
        /// </summary>
        public override void Reset()
        {
            Model.Reset();
        }

        /// <summary>
        /// Runs the analysys.
        /// </summary>
        /// <returns>Fitted parameters.</returns>    
        public override ParameterList Run()
        {
            double[] hist = (double[])this.MeasuredData.Values.GetValues().Clone();
            ISeries ts;

            // References whose unit converts to minutes are turned into a minute-based series
            // first, so the slope comes out per minute.
            if (ValleVik.Common.Unit.AreConvertible(this.MeasuredData.ReferenceValues.Unit, Common.TimeUnit.Minute))
                ts = new MidTimeSeries(this.MeasuredData.ReferenceValues.GetValues(Common.TimeUnit.Minute), Common.TimeUnit.Minute);
            else
                ts = this.MeasuredData.ReferenceValues;
            double[] tac = ts.GetValues();

            if (this.Model.Ic.Hidden && !this.Model.Slp.Hidden)
            {
                // Changes hist in place; hist is a copy of the measured values.
                Vector.Add(hist, -(double)Model.Ic);

                // The slope goes through the shifted data with a zero intercept, as
                // sum(x*y)/sum(x*x). For example, x = 1,2 and y = 2,4 give 10/5 = 2.
                Model.Slp.Value = Vector.Dot(tac, hist) / Vector.Dot(tac, tac);
            }
            else
            {
                Relations r = new Relations(tac, hist);

                if (this.Model.Slp.Hidden && !this.Model.Ic.Hidden)
                {
                    // With the slope kept, the intercept is chosen so that the line passes through
                    // the means: mean y minus slope times mean x.
                    this.Model.Ic.Value = r.YProperties.Mean - (double)(Model.Slp * r.XProperties.Mean);
                }
                else
                {
                    // With both parameters free, index 0 is read as the slope and index 2 as the
                    // intercept, and index 5 is squared into MSE.
                    double[] result = LinearRegression.Pearson(tac, hist);
                    this.Model.Slp.Value = result[0];
                    this.Model.Ic.Value = result[2];

                    this.MSE.Value = result[5] * result[5];
                    this.MSE.Unit = this.Model.SimulationUnit;
                }
            }
            this.Model.SetSimulation(ts, this.MeasuredData.Values.Unit);
            this.Model.Simulate();

            // R is the square root of the R squared between measured and simulated values, so it
            // is never negative.
            this.r.Value = Math.Sqrt(RSquared.R2.Calculate(this.MeasuredData.Values, this.Model.Result.Values));

            return this.Model.GetParameters();
        }
    }
}
