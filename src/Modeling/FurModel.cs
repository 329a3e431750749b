/*
 * Divides tissue values by the time-integrated plasma curve, sampled at the tissue times, to give
 * a per-frame ratio series in 1/minute. It also computes a single Fur value: the mean tissue level
 * over the scan divided by the plasma integral at the scan midpoint. MRf and MR scale that value
 * into metabolic-rate outputs. The plasma integral and its resampling are cached, and Init clears
 * both caches. The resampling also depends on the simulation times, so SetSimulation clears it.
 */
using ValleVik.Common;
using ValleVik.Modeling.Integrals;

namespace ValleVik.Modeling
{
    [Model(Name = "FUR",
         Description = "FUR plot", Category="Graphical")]
    public class FurModel : BaseModel
    {
        #region Inputs

        [ValueInput(Name = "LC", Description = "Lumped constant", DefaultValue = true)]
        public readonly DataQuantity LC = new DataQuantity(1.0, DataUnit.None);

        [ValueInput(Name = "Ca", Description = "Ca", DefaultValue = true)]
        public readonly DataQuantity Ca = new DataQuantity(1.0, DataUnit.MilliMoles);

        [ValueInput(Name = "Density", Description = "Density", DefaultValue = true)]
        public readonly DataQuantity Density = new DataQuantity(1.0, DataUnit.GramsPerMillilitre);

        [DataInitialization(Name = "Plasma", Description = "Plasma values used", DefaultValue = false)]
        public ITimeDataSeries Plasma;

        [DataInput(Name = "Tissue", Description = "Tissue values used", DefaultValue = false)]
        public ITimeDataSeries Tissue;

        #endregion

        /// <summary>
        /// Running integral of Plasma over minutes, filled lazily through IntegratedPlasma.
        /// </summary>
        ITimeDataSeries integratedPlasma;
        /// <summary>
        /// IntegratedPlasma resampled at the current simulation times, built lazily through
        /// InterpolatedPlasmaIntegral.
        /// </summary>
        ITimeDataSeries interpolatedPlasmaIntegral;

        #region Outputs

        [ValueOutput(Name = "FUR", Description = "Fur", Priority = 100)]
        public readonly DataQuantity Fur = new DataQuantity(0, DataUnit.MillilitresPerMillilitreMinutes);

        [ValueOutput(Name = "MRf", Description = "Metabolic rate factor", Priority = 1)]
        public DataQuantity MRf
        {
            get
            {
                // The factor 100 expresses the result per 100 grams. With Ca 5, Density 1.04 and
                // LC 0.8, MRf = 500/0.832 ≈ 601.
                return new DataQuantity(100.0*Ca.Value/(Density.Value*LC.Value), DataUnit.MicroMolesPer100Grams);
            }
        }

        [ValueOutput(Name = "MR", Description = "Metabolic rate", Priority = 10)]
        public DataQuantity MR
        {
            get
            {
                // For example, Fur 0.02 with MRf 601 gives MR ≈ 12.
                return new DataQuantity(Fur.Value*MRf, DataUnit.MicroMolesPerMinutePer100Grams);
            }
        }
        #endregion


        public override void Init()
        {
            base.Init();
            interpolatedPlasmaIntegral = null;
            integratedPlasma = null;
        }



        #region ITimeInvariantModel Members

        public override void SetSimulation(ISeries s)
        {
            // Times are converted to minutes before reaching the base, so the result indices line
            // up with the tissue frames.
            SetSimulationUnit(DataUnit.OnePerMinute);
            base.SetSimulation(new TimeSeries(s.GetValues(TimeUnit.Minute), TimeUnit.Minute));
            interpolatedPlasmaIntegral = null;
        }

        public override ISeries Simulate()
        {
            // Tissue and Plasma must be set before this call. The tissue times become the
            // simulation times, which also drops any cached interpolation so it is rebuilt for
            // these times.
            SetSimulation(Tissue.Times);
            
            // With no tissue samples or fewer than two plasma samples, nothing is computed and Fur
            // keeps its previous value.
            if (Tissue.Length < 1 || Plasma.Length < 2)
                return Result.Values;

            // dividing 
            double[] p = InterpolatedPlasmaIntegral.Values.GetValues();
            // Tissue values are read in the plasma unit, so the ratio to the plasma integral
            // leaves only a 1/minute unit.
            double[] t = Tissue.Values.GetValues(Plasma.Values.Unit);
            double[] v = Result.Values.GetValues();
            for (int i = 0; i < Tissue.Length; i++)
            {
                double c = p[i];
                // The ratio is taken only where the plasma integral is positive and is 0
                // otherwise. For example, tissue 3 over integral 150 gives 0.02.
                v[i] = c > 0 ? (t[i] / c) : 0;
            }

            // With more than one frame, Fur uses the time-averaged tissue level over the whole
            // scan rather than any one frame.
            if (Tissue.Times.Length > 1)
            {
                double start;
                double end;
                double integral;
                // For framed data, the tissue integral is the sum of each value times its frame
                // duration, and the span runs from the first frame start to the last frame end.
                // Frames 0–2 and 2–5 with values 4 and 6 give 8 + 18 = 26 over 5 minutes, a mean
                // of 5.2.
                if (Tissue.Times is IStartEndTimeSeries)
                {
                    IStartEndTimeSeries timeSeries = Tissue.Times as IStartEndTimeSeries;
                    double[] durations = timeSeries.Durations.GetValues(TimeUnit.Minute);

                    start = timeSeries.StartTimes.GetValues(TimeUnit.Minute)[0];
                    end = timeSeries.EndTimes.GetValues(TimeUnit.Minute)[Tissue.Length - 1];

                    integral = 0.0;
                    for (int i = 0; i < Tissue.Length; i++)
                    {
                        integral += durations[i] * t[i];
                    }
                }
                else
                {
                    // For point times, the tissue curve is integrated linearly and the span is
                    // taken from the first sample to the last.
                    double[] ts = Tissue.Times.GetValues(TimeUnit.Minute);
                    double[] tv = LinearIntegration.Integrate(Tissue, Plasma.Values.Unit, TimeUnit.Minute).Values.GetValues();

                    start = ts[0];
                    end = ts[ts.Length - 1];
                    integral = tv[tv.Length - 1] - tv[0];
                }

                double tMean = integral / (end - start);
                // The plasma integral is read at the middle of the span, so a 0–5 minute span uses
                // its value at 2.5 minutes.
                double pMean = ModelUtils.Interpolate(IntegratedPlasma, (start + end) * 0.5, TimeUnit.Minute);
                Fur.Value = tMean / pMean;
            }
            else
            {
                // A single frame uses its own per-frame ratio.
                Fur.Value = v[0];
            }

            return Result.Values;
        }

        #endregion

        #region Helpers
        ITimeDataSeries IntegratedPlasma
        {
            get
            {
                if (integratedPlasma == null)
                    IntegratePlasma();

                return integratedPlasma;
            }
        }

        ITimeDataSeries InterpolatedPlasmaIntegral
        {
            get
            {
                if (interpolatedPlasmaIntegral == null)
                    interpolatedPlasmaIntegral = ModelUtils.Interpolate(IntegratedPlasma, CurrentSimulation as ITimeSeries);

                return interpolatedPlasmaIntegral;
            }
        }

        void IntegratePlasma()
        {
            // Framed plasma goes through IntegrateToFrameMidTimes using frame starts and ends in
            // minutes, while sampled plasma is integrated linearly. In both cases the integral's
            // unit is the plasma unit times minutes.
            if (Plasma.Times is IStartEndTimeSeries)
            {
                double[] startTimes = (Plasma.Times as IStartEndTimeSeries).StartTimes.GetValues(TimeUnit.Minute);
                double[] endTimes = (Plasma.Times as IStartEndTimeSeries).EndTimes.GetValues(TimeUnit.Minute);
                double[] outTimes;
                double[] outValues;
                LinearIntegration.IntegrateToFrameMidTimes(startTimes, endTimes, Plasma.Values.GetValues(), out outTimes, out outValues);
                integratedPlasma = new TimeDataSeries(new DataSeries(outTimes, Plasma.Values.Unit * TimeUnit.Minute), Plasma.Times);
            }
            else
                integratedPlasma = LinearIntegration.Integrate(Plasma, TimeUnit.Minute);
        }
        #endregion
    }

}
