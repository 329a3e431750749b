/*
 * Simulates a three-tissue model whose compartments lie in series: C1 exchanges with plasma and
 * with C2, and C2 with C3. One pass runs over the frames, and each step solves the three
 * concentrations together from the integrated input and the running trapezoid integrals of the
 * compartments, then stores their sum in Result. General3TCModelSeries then mixes that sum with
 * the input curve by the blood fraction Va. The code writes into the arrays from C1, C2, C3 and
 * Result, so SetSimulation must have sized them first.
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Three tissue compartment Model with plasma counts in series
    /// </summary>
    public class CM3TSeries : CM3T
    {
        #region ISimulationModel Members

        public override ISeries Simulate()
        {
            double Ix0 = 0;
            double Ix1 = 0;
            double Ix2 = 0;

            double Lx0 = 0;
            double Lx1 = 0;
            double Lx2 = 0;

            double[] x0 = C1.Values.GetValues();
            double[] x1 = C2.Values.GetValues();
            double[] x2 = C3.Values.GetValues();
           
            double[] r = Result.Values.GetValues();

            double[] DTimes = HalfDeltaTimes.GetValues();
            double[] XValues = IntegratedInput.Values.GetValues();
           
           
            for (int i = 0; i < r.Length; ++i)
            {
                double t = DTimes[i];//halfdelta
                double u = XValues[i];

                // Running trapezoid integrals: Ix holds the integral up to the previous frame, and
                // t times the previous value adds its half of the new interval. The other half, t
                // times the new value, enters the solve below.
                double ix0 = Ix0 + t * Lx0;
                double ix1 = Ix1 + t * Lx1;
                double ix2 = Ix2 + t * Lx2;

                double t1 = 1 + K6 * t;
                double ctt = (K5 * K6 * t) / t1;
                double ctf = (K4 * K6 * t) / t1;
                double k4k51kf = K4 + K5 - ctt;

                double ct = 1 + k4k51kf * t;
                double ltot = K2 + K3;

                // Solves three equations together, each integral ending in t times the unknown: C1
                // = K1*u - (K2+K3)*∫C1 + K4*∫C2, C2 = K3*∫C1 - (K4+K5)*∫C2 + K6*∫C3, and C3 =
                // K5*∫C2 - K6*∫C3. ctt and ctf carry C3 folded into the C2 equation.
                double Numerator = ((K1 * u * ct) + ((K3 * K4 * t) - ltot * ct) * ix0 + (K4 * ix1) + ctf * ix2);
                double Denominator = ct * (1d + t * ltot) - (K3 * K4 * (t * t));

                x0[i] = Numerator / Denominator;
             
                double ix00 = ix0 + t * x0[i];

                // Only the compartment 3 term carries 1/t1 (from folding compartment 3 in).
                double ix11Num = (K3 * ix00) - k4k51kf * ix1 + K6 * ix2 / t1;
                double ix11Den = ct;

                x1[i] = ix11Num / ix11Den;

                double ix12 = ix1 + t * x1[i];
                // Uses ix12, the integral already updated with this frame's C2.
                x2[i] = ((K5 * ix12) - (K6 * ix2)) / t1;

                double ix21 = ix2 + t * x2[i];

                // Clamping comes after ix00, ix12 and ix21 are taken, so the integrals keep the
                // unclamped values while Lx0 to Lx2 and r use the clamped ones.
                if (x0[i] < 0) { x0[i] = 0; }
                if (x1[i] < 0) { x1[i] = 0; }
                if (x2[i] < 0) { x2[i] = 0; }
                
                //Update Values for Next iteration

                Ix0 = ix00;
                Ix1 = ix12;
                Ix2 = ix21;

                r[i] = x0[i] + x1[i] + x2[i];

                Lx0 = x0[i];
                Lx1 = x1[i];
                Lx2 = x2[i];
            }

            return Result.Values;

        }
        #endregion
    }
    /// <summary>
    /// Generic three tissue compartmental model in series
    /// </summary>
    [Model(Name = "3TCM series", Description = "General 3-tissue compartmental model in series", Category = "Compartment.Generic")]
    public class General3TCModelSeries : CM3TSeries
    {
        [Parameter(Name = "VA", DefaultValue = true)]
        public readonly OptimizationParameter Va = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitre, 0, 1);

        public override ISeries Simulate()
        {
            base.Simulate();

            double[] f = InterpolatedInput.Values.GetValues();
            double[] r = Result.Values.GetValues();

            for (int i = 0; i < r.Length; ++i)
            {
                // Va weighs the input curve against the tissue sum: with Va 0.05, tissue 10 and
                // input 100 the result is 0.95*10 + 0.05*100 = 14.5.
                r[i] = (1 - Va) * r[i] + Va * f[i];
            }

            return Result.Values;
        }
    }
}
