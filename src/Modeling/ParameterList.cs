using System;
using System.Collections.Generic;

namespace ValleVik.Modeling
{
    /// <summary>
    /// An ordered list of parameters. The list holds the given parameter objects themselves (a
    /// model's list is its live fields); Clone copies the parameters.
    /// </summary>
    public class ParameterList : List<OptimizationParameter>, ICloneable
    {
        public ParameterList(IEnumerable<OptimizationParameter> parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// The parameters that are not hidden, in order (the same objects).
        /// </summary>
        public ParameterList Visible
        {
            get { return new ParameterList(FindAll(delegate(OptimizationParameter p) { return !p.Hidden; })); }
        }

        public int VisibleCount
        {
            get { return FindAll(delegate(OptimizationParameter p) { return !p.Hidden; }).Count; }
        }

        public object Clone()
        {
            return new ParameterList(ConvertAll(delegate(OptimizationParameter p) { return (OptimizationParameter)p.Clone(); }));
        }

        /// <summary>
        /// All values, hidden ones included.
        /// </summary>
        public static explicit operator double[](ParameterList p)
        {
            return p.ConvertAll(delegate(OptimizationParameter o) { return o.Value; }).ToArray();
        }

        /// <summary>
        /// New unbounded parameters holding the values.
        /// </summary>
        public static explicit operator ParameterList(double[] d)
        {
            return new ParameterList(Array.ConvertAll(d, delegate(double v) { return new OptimizationParameter(v, double.NegativeInfinity, double.PositiveInfinity); }));
        }

        public override string ToString()
        {
            return string.Join(" ", ConvertAll(delegate(OptimizationParameter p) { return p.ToString(); }));
        }
    }
}
