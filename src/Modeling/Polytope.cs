using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// The vertices of a Nelder-Mead simplex with their function values.
    /// </summary>
    public class Polytope
    {
        private readonly List<Vector> vertices = new List<Vector>();
        private readonly List<double> values = new List<double>();

        /// <summary>
        /// Adds a copy of v, so the caller may go on changing its own vector.
        /// </summary>
        public void Add(Vector v, double f)
        {
            Vector copy = new Vector(v.Length);
            for (int i = 0; i < v.Length; i++)
                copy[i] = v[i];
            vertices.Add(copy);
            values.Add(f);
        }

        private int WorstIndex
        {
            get
            {
                int w = 0;
                for (int i = 1; i < values.Count; i++)
                    if (values[i] > values[w]) w = i;
                return w;
            }
        }

        private int BestIndex
        {
            get
            {
                int b = 0;
                for (int i = 1; i < values.Count; i++)
                    if (values[i] < values[b]) b = i;
                return b;
            }
        }

        /// <summary>
        /// The worst vertex (highest function value).
        /// </summary>
        public Vector GetMaximum()
        {
            return vertices[WorstIndex];
        }

        /// <summary>
        /// The best vertex (lowest function value).
        /// </summary>
        public Vector GetMinimum()
        {
            return vertices[BestIndex];
        }

        /// <summary>
        /// Writes c + scale·(c − worst) into result, where c is the centroid of the other vertices.
        /// </summary>
        public void GetReflection(Vector worst, double scale, ref Vector result)
        {
            int n = worst.Length;
            for (int i = 0; i < n; i++)
            {
                double c = 0;
                int count = 0;
                foreach (Vector v in vertices)
                {
                    if (ReferenceEquals(v, worst)) continue;
                    c += v[i];
                    count++;
                }
                c /= count;
                result[i] = c + scale * (c - worst[i]);
            }
        }

        /// <summary>
        /// True if f is below the second-worst value.
        /// </summary>
        public bool IsBetter(double f)
        {
            int w = WorstIndex;
            for (int i = 0; i < values.Count; i++)
                if (i != w && f < values[i]) return true;
            return false;
        }

        /// <summary>
        /// True if f is below the best value.
        /// </summary>
        public bool IsBest(double f)
        {
            return f < values[BestIndex];
        }

        /// <summary>
        /// Stores v (not a copy) in place of the worst vertex and returns the removed vertex.
        /// </summary>
        public Vector ReplaceWorst(Vector v, double f)
        {
            int w = WorstIndex;
            Vector old = vertices[w];
            vertices[w] = v;
            values[w] = f;
            return old;
        }

        public Vector[] GetVertices()
        {
            return vertices.ToArray();
        }
    }
}
