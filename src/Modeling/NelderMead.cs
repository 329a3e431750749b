using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Nelder-Mead simplex optimiser that uses reflection, expansion, contraction and shrink
    /// scales.
    /// </summary>
    [Optimization(Name="Nelder-Mead", Description="Simplex Variant")]
    public class NelderMead:Optimization
    {
        Polytope ptope;
        Vector candidate;
        Vector newcandidate;

        private int maxIterations = 1000;

        /// <summary>
        /// Clearing the polytope makes the next Step rebuild it around the starting point.
        /// </summary>
        public override void Init()
        {
            base.Init();
            ptope = null;
            candidate = new Vector(NumberOfParametersInUse);
            newcandidate = new Vector(NumberOfParametersInUse);
        }

        [ValueInput(Name = "Alpha", Description = "Reflection scale", DefaultValue = true)]
        public double Alpha = 1.0;
        [ValueInput(Name = "Gamma", Description = "Expansion scale", DefaultValue = true)]
        public double Gamma = 2.0;
        [ValueInput(Name = "Rho", Description = "Contraction scale", DefaultValue = true)]
        public double Rho = 0.5;
        [ValueInput(Name = "Theta", Description = "Shrink scale", DefaultValue = true)]
        public double Theta = 0.5;

        /// <summary>
        /// Writes gamma·old + (1−gamma)·worst into cand; gamma 2 steps beyond old, away from worst.
        /// </summary>
        void UpdateCandidate(Vector old, Vector worst, double gamma, ref Vector cand)
        {
            for (int i = 0; i < cand.Length; ++i)
            {
                cand[i] = gamma * old[i] + (1.0 - gamma) * worst[i];
            }
        }

        void SwapReferences(ref Vector a, ref Vector b)
        {
            Vector tmp = a;
            a = b; b = tmp;
        }

        /// <summary>
        /// One iteration; n receives the best vertex so far. p is used only when the polytope is
        /// built or shrunk.
        /// </summary>
        protected override void Step(double[] p, ref double[] n)
        {
            if (ptope == null) { MakePolytope(p, Alpha); }

            Vector lastry = ptope.GetMaximum();
            ptope.GetReflection(lastry, Alpha, ref candidate);
            double fn = ConstrainedTargetFunction(candidate);

            if (ptope.IsBetter(fn))
            {
                if (ptope.IsBest(fn))
                {
                    // Expansion keeps going as long as each step improves on the last.
                    UpdateCandidate(candidate, lastry, Gamma, ref newcandidate);
                    double fnv = ConstrainedTargetFunction(newcandidate);

                    while (fnv < fn)
                    {
                        // A swap rather than a copy keeps the best point in candidate without
                        // allocating.
                        SwapReferences(ref candidate, ref newcandidate);
                        fn = fnv;

                        UpdateCandidate(candidate, lastry, Gamma, ref newcandidate);
                        fnv = ConstrainedTargetFunction(newcandidate);
                    }
                }

                // ReplaceWorst returns a vector that is reused as the next scratch buffer.
                candidate = ptope.ReplaceWorst(candidate, fn);
            }
            else
            {
                ptope.GetReflection(lastry, Rho, ref newcandidate);
                double fnev = ConstrainedTargetFunction(newcandidate);

                if (fnev < fn) { newcandidate = ptope.ReplaceWorst(newcandidate, fnev); }
                else { MakePolytope(p, Theta); }
            }

            Array.Copy(ptope.GetMinimum(), n, n.Length);
        }

        /// <summary>
        /// Builds n+1 vertices: initial plus one step of length scale along each axis.
        /// </summary>
        void MakePolytope(Vector initial, double scale)
        {
            ptope = new Polytope();
            double fn = ConstrainedTargetFunction(initial);

            ptope.Add(initial, fn);

            for (int i = 0; i < initial.Length; ++i)
            {
                Vector pv = initial + scale * Vector.Unit(initial.Length, i);
                fn = ConstrainedTargetFunction(pv);
                ptope.Add(pv, fn);
            }
        }

        public Vector[] GetSimplex()
        {
            return ptope.GetVertices();
        }

        public override int MaximumIterations
        {
            get
            {
                return maxIterations;
            }
            set
            {
                maxIterations = value;
            }
        }
    }
}
