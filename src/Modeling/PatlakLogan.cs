/*
 * Defines the Patlak and Logan graphical analyses. Each one is a LineModel carrying slope and
 * intercept parameters, and each is paired with a fit process that turns plasma and tissue curves
 * into linear plot points. Init must run before Run: it attaches the fit's model to Linefitter and
 * hides the intercept when UseFixedIntercept is set. Run builds the x and y lists, applies the
 * optional early-point filter, appends the last sample, hands the points to Linefitter and then
 * simulates the model with the fitted parameters.
 */
using System;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [Model(Name = "Patlak", Description = "Patlak linear plot", Category = "Graphical")]
    public class PatlakModel : LineModel
    {
        /// <summary>
        /// The bounds come from int.MinValue and int.MaxValue, so the slope is effectively
        /// unconstrained in both directions.
        /// </summary>
        [Parameter(Name = "Ki", Description = "Slope", DefaultValue = true, Priority = 10)]
        public readonly OptimizationParameter Ki = new OptimizationParameter(1, DataUnit.MillilitresPerMillilitreMinutes, int.MinValue, int.MaxValue);

        [Parameter(Name = "Ic", Description = "Baseline", DefaultValue = true, Priority = 1)]
        public readonly OptimizationParameter Intercept = new OptimizationParameter(0, DataUnit.MillilitresPerMillilitre, int.MinValue, int.MaxValue);

        /// <summary>
        /// The generic line-fitting code writes its slope through Slp, which places the result in
        /// Ki.
        /// </summary>
        public override OptimizationParameter Slp
        {
            get
            {
                return Ki;
            }
        }

        public override OptimizationParameter Ic
        {
            get
            {
                return Intercept;
            }
        }

    }

    [FitProcess(Name="Patlak", Description="Ref.: http://www.petmodels.example/modelling/guide/patlak_plot.html", Category="Graphical")]
	public class PatlakFit : PatlakLoganBase
    {
		/// <summary>
		/// There is one model instance per fit; LinearModel returns it, so the fitted parameters
		/// and the simulation live on this object.
		/// </summary>
		PatlakModel plot = new PatlakModel();

		[ValueInput(Name = "Patlak plot", Description = "Linear Patlak plot", DefaultValue = true, Priority = 1)]
		public override LineModel LinearModel
		{
			get
			{
				return plot;
			}
		}

        /// <summary>
        /// The order matters: the base is set up first, and Linefitter.Init runs last so that it
        /// sees both the model and the intercept's hidden state.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Linefitter.Model = LinearModel;
            Linefitter.Model.Ic.Hidden = UseFixedIntercept;
            Linefitter.Init();
        }

        public override ParameterList Run()
        {

			// Plasma is converted to the tissue unit so that the ratios below combine consistent
			// units.
			double[] a = InterpolatedPlasma.Values.GetValues(Tissue.Values.Unit);
			double[] c = ((ISeries)InterpolatedPlasmaIntegral.Values).GetValues();
			double[] h = ((ISeries)Tissue.Values).GetValues();
			
			List<double> dv = new List<double>();
			List<double> theta = new List<double>();

			int i = a.Length - 1;

			// The last sample is taken before filtering so it serves as the upper bound for
			// earlier points, and it is always appended as the final plot point (undivided with a
			// fixed intercept, like the others).
			double max1 = c[i] / a[i];
			// x is the plasma integral over plasma and y is tissue over plasma. For the last
			// sample, c=30, a=2 and h=4 give max1=15 and max2=2.
			double max2 = h[i] / a[i];

			// The last index is left out and appended after the loop, where i has reached h.Length
			// - 1.
			for (i = 0; i < h.Length - 1; i++)
			{
				// With a fixed intercept the raw integral and tissue values are used, without
				// dividing by plasma.
				if (UseFixedIntercept)
				{
					dv.Add(c[i]);
					theta.Add(h[i]);
				}
				else if (a[i] != 0)
				{
					double point1 = c[i] / a[i];
					double point2 = h[i] / a[i];

					// A point is kept when filtering is off, when it is in the second half (with
					// 10 samples, indices 5–8 always pass because of integer division), or when
					// neither ratio exceeds the last sample's. Samples whose plasma is zero were
					// already skipped, which avoids division by zero.
					if (!FilterValues || i >= h.Length / 2 || (point1 <= max1 && point2 <= max2))
					{
						dv.Add(point1);
						theta.Add(point2);
					}
				}
			}

			dv.Add(UseFixedIntercept ? c[i] : max1);
			theta.Add(UseFixedIntercept ? h[i] : max2);

			// The count includes samples dropped for zero plasma, not only those removed by the
			// filter.
			if (FilterValues)
				Logger.Log.Info(this, (h.Length - dv.Count) + " points were discarded");

			// This is only a warning; the fit still runs with the points it has.
			if (dv.Count < 2)
				Logger.Log.Warn(this, "Not enough points for calculating the plot");

			// Theta is built from the x list dv and Dv from the y list theta.
			this.Theta = new DataSeries(dv.ToArray(), DataUnit.MillilitresPerMillilitreMinutes);
			this.Dv = new DataSeries(theta.ToArray(), DataUnit.MillilitresPerMillilitre);

			// Gives the model the x values and the y unit so that Simulate after the fit can
			// produce a curve at those points.
			LinearModel.SetSimulation(Theta, Dv.Unit);

			Linefitter.MeasuredData = new Plot(Dv, Theta);
            ParameterList result = Linefitter.Run();

            // Simulate runs after Linefitter.Run, so the curve reflects the fitted slope and
            // intercept.
            LinearModel.Simulate();
			return result;
        }
    }


    [Model(Name="Logan", Description="Logan linear plot", Category="Graphical")]
    public class LoganModel : LineModel
    {
        [Parameter(Name="DVR", Description="Slope", DefaultValue=true, Priority=10)]
        public readonly OptimizationParameter Dvr = new OptimizationParameter(1, DataUnit.MillilitresPerMillilitre, int.MinValue, int.MaxValue);

		[Parameter(Name = "Ic", Description = "Baseline", DefaultValue = true, Priority = 1)]
        public readonly OptimizationParameter Intercept = new OptimizationParameter(0, DataUnit.MillilitreMinutesPerMillilitres, int.MinValue, int.MaxValue);

        public override OptimizationParameter Slp
        {
            get
            {
                return Dvr;
            }
        }

        public override OptimizationParameter Ic
        {
            get
            {
                return Intercept;
            }
        }

    }

    [FitProcess(Name = "Logan", Description = "Ref.: http://www.petmodels.example/modelling/guide/logan_plot.html", Category = "Graphical")]
	public class LoganFit : PatlakLoganBase
    {
		LoganModel plot = new LoganModel();

        [ValueInput(Name = "K2", Description = "", DefaultValue = true)]
		public double K2 = 0.0;

        [ValueInput(Name = "Use K2", Description = "", DefaultValue = true)]
        public bool UseK2 = false;
        
        [ValueInput(Name = "Logan plot", Description = "Linear plot", DefaultValue = true, Priority = 1)]
		public override LineModel LinearModel
		{
			get
			{
				return plot;
			}
		}

        public override void Init()
        {
            base.Init();
            Linefitter.Model = LinearModel;
            // The intercept parameter is hidden whenever UseFixedIntercept is set.
            Linefitter.Model.Ic.Hidden = UseFixedIntercept;
            Linefitter.Init();
        }

        public override ParameterList Run()
        {

			// Plasma values are used without unit conversion here.
			double[] ca = ((ISeries)InterpolatedPlasma.Values).GetValues();
			double[] c = ((ISeries)InterpolatedPlasmaIntegral.Values).GetValues();
			double[] h = ((ISeries)Tissue.Values).GetValues();
            // The tissue integral is the y numerator of each Logan point.
            double[] hIntegralList = ((ISeries)InterpolateAndIntegrateTissue().Values).GetValues();
            
			List<double> dv = new List<double>();
			List<double> theta = new List<double>();

            int i = h.Length - 1;

            double max1, max2;

            // With UseK2 the x value becomes (plasma integral + plasma / K2) / tissue; K2 = 0
            // makes it divide by zero.
            if (UseK2)
			    max1 = (c[i] + ca[i] / K2) / h[i];
            else
                max1 = c[i] / h[i];
            
            // y is the tissue integral over tissue; for the last sample, an integral of 20 and a
            // tissue value of 4 give 5.
            max2 = hIntegralList[i] / h[i];

            for (i = 0; i < h.Length - 1; i++)
            {
                if (UseFixedIntercept)
                {
                    // The K2 term adds plasma over K2 to the plasma integral; for example, c=10,
                    // ca=2 and K2=0.5 give 14.
                    if (UseK2)
                        dv.Add(c[i] + ca[i] / K2);
                    else
                        dv.Add(c[i]);

                    theta.Add(hIntegralList[i]);
                }
                else if (ca[i] != 0)
                {
                    double point1, point2;
                    
                    if (UseK2)
                        point1 = (c[i] + ca[i] / K2) / h[i];
                    else
                        point1 = c[i] / h[i];


                    point2 = hIntegralList[i] / h[i];

                    // Uses the same keep rule as Patlak: filter off, second half, or both ratios
                    // at most the last sample's.
                    if (!FilterValues || i >= h.Length / 2 || (point1 <= max1 && point2 <= max2))
                    {
                        dv.Add(point1);
                        theta.Add(point2);
                    }
                }
            }

            // After the loop i is h.Length - 1, so the last sample is appended in the same form as
            // the other points.
            dv.Add(UseFixedIntercept ? (UseK2 ? c[i] + ca[i] / K2 : c[i]) : max1);
            theta.Add(UseFixedIntercept ? hIntegralList[i] : max2);

            if (FilterValues)
                Logger.Log.Info(this, (h.Length - dv.Count) + " points were discarded");

            if (dv.Count < 2)
                Logger.Log.Warn(this, "Not enough points for calculating the plot");

            this.Theta = new DataSeries(dv.ToArray(), DataUnit.MillilitreMinutesPerMillilitres);
            this.Dv = new DataSeries(theta.ToArray(), DataUnit.MillilitreMinutesPerMillilitres);

			Linefitter.MeasuredData = new Plot(Dv, Theta);
            ParameterList result = Linefitter.Run();

            LinearModel.Simulate();
			return result;

        }

        /// <summary>
        /// The tissue integral is returned as a series on the original Tissue.Times.
        /// </summary>
        ITimeDataSeries InterpolateAndIntegrateTissue()
        {
			double[] h;
			double[] times;

			if(Tissue.Times is IStartEndTimeSeries){
				IStartEndTimeSeries time = (IStartEndTimeSeries)Tissue.Times;

				// For frames with start and end times, the integral is taken at the frame mid
				// times in minutes, and the returned times array is not used.
				Integrals.LinearIntegration.IntegrateToFrameMidTimes(time.StartTimes.GetValues(TimeUnit.Minute), time.EndTimes.GetValues(TimeUnit.Minute),
					((ISeries)Tissue.Values).GetValues(), out h, out times);

				return new TimeDataSeries(new DataSeries(h), Tissue.Times);
			}
			else{
				double[] a;
				// Other time series are sampled at their own times in minutes; only the h output
				// is kept.
				Integrals.LinearInterpolation.Interpolate(Tissue.Times.GetValues(TimeUnit.Minute), ((ISeries)Tissue.Values).GetValues(),
				Tissue.Times.GetValues(TimeUnit.Minute), out a, out h, out times);

				return new TimeDataSeries(new DataSeries(h), Tissue.Times);
			}
        }

    }




}
