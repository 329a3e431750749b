/*
 * Nelder–Mead simplex minimizer: each Step moves a polytope of parameter vectors once and copies
 * its best vertex into n. The first Step after Init builds the polytope around p. Later steps
 * reflect the worst vertex and expand while that keeps improving, or else contract. When
 * contraction fails, the polytope is rebuilt around p with step Theta. candidate and newcandidate
 * are reusable buffers, sized in Init to the number of parameters in use.
 */
using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    [Optimization(Name="Nelder-Mead", Description="Simplex Variant")]
    public class NelderMead:Optimization
    {
        Polytope polytope;
        Vector candidate;
        Vector newcandidate;

        private int maxIterations = 1000;

        public override void Init()
        {
            base.Init();
            polytope = null;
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

        protected override void Step(double[] p, ref double[] n)
        {
            // The polytope persists between calls, so p matters only after Init left it null or
            // when a failed contraction rebuilds it.
            if (polytope == null) { MakePolytope(p, Alpha); }

            Vector worst = polytope.GetMaximum();
            polytope.GetReflection(worst, Alpha, ref candidate);
            double fn = ConstrainedTargetFunction(candidate);

            if (polytope.IsBetter(fn))
            {
                if (polytope.IsBest(fn))
                {
                    UpdateCandidate(candidate, worst, Gamma, ref newcandidate);
                    double expandedValue = ConstrainedTargetFunction(newcandidate);

                    // Expansion repeats without a limit while the value keeps falling. With Gamma
                    // 2 each try lies at 2*candidate - worst, so from worst 0 and candidate 1 the
                    // tries are 2, then 4.
                    while (expandedValue < fn)
                    {
                        // Swapping the buffers keeps the better point in candidate without
                        // allocating.
                        SwapReferences(ref candidate, ref newcandidate);
                        fn = expandedValue;

                        UpdateCandidate(candidate, worst, Gamma, ref newcandidate);
                        expandedValue = ConstrainedTargetFunction(newcandidate);
                    }
                }

                // ReplaceWorst's returned Vector becomes the buffer that later calls write into.
                candidate = polytope.ReplaceWorst(candidate, fn);
            }
            else
            {
                polytope.GetReflection(worst, Rho, ref newcandidate);
                double contractedValue = ConstrainedTargetFunction(newcandidate);

                // A contracted point better than the reflected value replaces the worst; otherwise
                // the polytope is rebuilt around p with Theta in place of Alpha as the edge
                // length.
                if (contractedValue < fn) { newcandidate = polytope.ReplaceWorst(newcandidate, contractedValue); }
                else { MakePolytope(p, Theta); }
            }

            Array.Copy(polytope.GetMinimum(), n, n.Length);
        }

        /// <summary>
        /// Builds one vertex more than there are parameters: initial, plus initial shifted by scale
        /// along each unit axis, evaluating the target once per vertex.
        /// </summary>
        void MakePolytope(Vector initial, double scale)
        {
            polytope = new Polytope();
            double fn = ConstrainedTargetFunction(initial);

            polytope.Add(initial, fn);

            for (int i = 0; i < initial.Length; ++i)
            {
                Vector pv = initial + scale * Vector.Unit(initial.Length, i);
                fn = ConstrainedTargetFunction(pv);
                polytope.Add(pv, fn);
            }
        }

        /// <summary>
        /// Before the first Step after Init the polytope is null, and this throws
        /// NullReferenceException.
        /// </summary>
        public Vector[] GetSimplex()
        {
            return polytope.GetVertices();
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
