/*
 * Holds the shared inputs, outputs and cached plasma series for linear-plot fits such as the
 * Patlak plot, and leaves Run and LinearModel to subclasses. Modeling attributes name and describe
 * each member as an input or an output. Series derived from plasma are computed lazily from Plasma
 * and Tissue, and stay cached until Reset or Init clears them.
 */
using System;

using ValleVik.Common;

namespace ValleVik.Modeling
{
	public abstract class PatlakLoganBase : IFitProcess, IModelingComponent
	{
		#region Inputs
		[ValueInput(Name="Use fixed intercept", Description="Use fixed intercept value for fitting", DefaultValue=true)]
		public bool UseFixedIntercept;

		[ValueInput(Name="Patlak plot", Description="Linear Patlak plot", DefaultValue=true, Priority=1)]
		public abstract LineModel LinearModel 
		{get;}

		[DataInitialization(Name="Plasma", Description="Plasma values used", DefaultValue=false)]
        public ITimeDataSeries Plasma;

		[DataInput(Name="Tissue", Description="Tissue values used", DefaultValue=false)]
        public ITimeDataSeries Tissue;	
		#endregion
	
		#region Outputs
		[ValueOutput(Name="R", Description="R", Priority = 0)]
		public DataQuantity R
		{
			get
			{
				// R is the square root of the R² between Dv and the fitted model's values. It is 1
				// when either is missing or their lengths differ. The same r instance is updated
				// and returned on every read.
				if(Dv != null && LinearModel.Result != null && Dv.Length == LinearModel.Result.Length)
					r.Value = Math.Sqrt(ValleVik.Modeling.RSquared.R2.Calculate(this.Dv, LinearModel.Result.Values));
				else
					r.Value = 1;

				return r;
			}
		}

		DataQuantity r = new DataQuantity(1, DataUnit.None);

		[ValueOutput(Name="MSE", Description="Mean squared error", Priority = 0)]
		public double MSE
		{
			get
			{
				return Linefitter.MSE;
			}
		}

		[DataOutput(Name="Theta", Description="Integrated plasma / plasma")]
        public IDataSeries Theta;

		[DataOutput(Name="Dv", Description="Integrated tissue / tissue")]
        public IDataSeries Dv;
        #endregion	

		#region Protected helpers
		protected ITimeDataSeries IntegratedPlasma
		{
			get	
			{
				if (this.integratedPlasma == null)
				{
					// The integral is in the tissue's value unit over minutes. The interpolated
					// integral is cleared because it is resampled from this series.
					this.integratedPlasma = ValleVik.Modeling.Integrals.LinearIntegration.Integrate(this.Plasma, this.Tissue.Values.Unit, TimeUnit.Minute);
					this.interpolatedPlasmaIntegral = null; //Mark this as non-valid..;
				}

				return this.integratedPlasma;
			}
		}

        protected ITimeDataSeries InterpolatedPlasma
        {
            get
            {
                if (this.interpolatedPlasma == null)
                {
                    // Plasma is resampled at the tissue sample times, so both series line up point
                    // by point.
                    this.interpolatedPlasma = ModelUtils.Interpolate(this.Plasma, this.Tissue.Times, this.Tissue.Values.Unit); ;
                }

                return this.interpolatedPlasma;
            }
        }

        protected ITimeDataSeries InterpolatedPlasmaIntegral
        {
            get
            {
                if (this.interpolatedPlasmaIntegral == null)
                {
                    this.interpolatedPlasmaIntegral = ModelUtils.Interpolate(this.IntegratedPlasma, this.Tissue.Times);;
                }

                return this.interpolatedPlasmaIntegral;
            }
        }

		/// <summary>
		/// Each cache is null until first read. Changing Plasma or Tissue does not refresh it, so
		/// callers clear it with Reset or Init.
		/// </summary>
		ITimeDataSeries integratedPlasma;
        ITimeDataSeries interpolatedPlasmaIntegral;
        ITimeDataSeries interpolatedPlasma;
		protected LinearRegressionFit Linefitter = new LinearRegressionFit();
		#endregion

		#region IFitProcess Members

		public abstract ParameterList Run();

		public virtual void Reset()
		{
		    this.integratedPlasma = null;
            this.interpolatedPlasmaIntegral = null;
            this.interpolatedPlasma = null;

            this.Linefitter.Reset();
        }

		public ValleVik.Common.IPlot LastFittedData
		{
			get
			{
                return new Plot(this.Dv, this.Theta);
            }
		}


        /// <summary>
        /// Clears the same caches as Reset, but calls Linefitter.Init instead of Linefitter.Reset.
        /// </summary>
        public virtual void Init()
        {
            this.integratedPlasma = null;
            this.interpolatedPlasmaIntegral = null;
            this.interpolatedPlasma = null;
            this.Linefitter.Init();
        }

        [ValueInput(Name = "Use value filtering", Description = "Reject high ratios at the beginning of the series", DefaultValue = true)]
        public bool FilterValues = true;

        #endregion
	}
}
