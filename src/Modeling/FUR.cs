/*
 * Presents a FurModel as a fit process. Init and Reset pass straight to the model, Run simulates
 * it and returns its parameters, and LastFittedData pairs the model's latest result values with
 * the tissue times.
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [FitProcess(Name = "FUR", Description = "FUR index", Category="Graphical")]
    public class FUR : IFitProcess
    {
        [ValueInput(Name = "FUR plot", Description = "Fur plot", DefaultValue = true)]
        public FurModel FurPlot = new FurModel();

        #region IModelingComponent Members

        public ParameterList Run()
        {
            FurPlot.Simulate();
            return FurPlot.GetParameters();
        }

        public ValleVik.Common.IPlot LastFittedData
        {
            get { return new ValleVik.Common.TimeDataSeries(FurPlot.Result.Values, FurPlot.Tissue.Times); }
        }

        public void Init()
        {
            FurPlot.Init();
        }

        public virtual void Reset()
        {
            FurPlot.Reset();
        }

        #endregion
    }

}
