/*
 * Fits the Kmono model by handing it to a CustomFit, then labels the fitted amplitude and slope
 * with units built from the unit of the measured data.
 */
using static ValleVik.Common.Logger;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [FitProcess(Name = "Kmono", Description = "Linear regression fit to linearized logarithmic data", Category = "Graphical")]
	public class KmonoFit: SingleFitProcess
	{
		CustomFit fit = new CustomFit();

		[ValueInput(Name = "Model", DefaultValue = true)]
		public Kmono Model=new Kmono();

        /// <summary>
        /// Must run before Run, since this is what connects Model to the inner fit.
        /// </summary>
        public override void Init() { 
            fit.Model = Model;
            fit.Init();
        }

		public override ParameterList Run()
		{
			fit.MeasuredData = MeasuredData;
			fit.Run();
            // With data in kBq/ml, the amplitude unit becomes ln[kBq/ml], and the slope unit
            // becomes that string, a slash and the minute unit's string.
            Model.Amplitude.Unit = new DataUnit("ln[" + MeasuredData.Values.Unit.UnitString + "]");
            Model.KmonoSlope.Unit = new DataUnit(Model.Amplitude.Unit.UnitString + "/" + TimeUnit.Minute.UnitString);
			return Model.GetParameters();
		}
        public override void Reset()
        {
            fit.Reset();
        }
	}
}
