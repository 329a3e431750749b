/*
 * Base fit process that forwards Run, Init and Reset to an inner CustomFit, copying MeasuredData
 * into it at each Run.
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public abstract class SimpleFit : IFitProcess
    {
        protected CustomFit simpleFit = new CustomFit();

        [ DataInput(Name = "Measured data", Description = "Data to fit to model", DefaultValue = false, Category = "Compartment.Generic")]
        public IPlot MeasuredData;

        /// <summary>
        /// Reads the standard deviation from the metric's last Calculate call; a metric that isn't
        /// a BaseMetric makes the as cast null, and this throws NullReferenceException.
        /// </summary>
        [DataOutput(Name = "STD", Description = "Standard deviation")]
        public double STD { get { return (simpleFit.Metric as BaseMetric).STD; } }

        #region IFitProcess Members

        public ParameterList Run()
        {
            simpleFit.MeasuredData = MeasuredData;
            return simpleFit.Run();
        }

        public virtual void Init()
        {
            simpleFit.Init();
        }

        public void Reset() { simpleFit.Reset(); }

        public IPlot LastFittedData { get { return simpleFit.LastFittedData; } }
        #endregion
    }
}
