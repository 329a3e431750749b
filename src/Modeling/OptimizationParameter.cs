using System;
using ValleVik.Common;

namespace ValleVik.Modeling
{
    /// <summary>
    /// A model parameter with a unit and bounds (infinite bounds mean unbounded). The value is not
    /// clamped to the bounds; optimizers apply them as constraints. A hidden parameter is kept
    /// fixed while optimizing.
    /// </summary>
    public class OptimizationParameter : ICloneable
    {
        private readonly double minimum;
        private readonly double maximum;

        public OptimizationParameter(double value, DataUnit unit, double min, double max)
        {
            Value = value;
            Unit = unit;
            minimum = min;
            maximum = max;
        }

        public OptimizationParameter(double value, double min, double max)
            : this(value, DataUnit.None, min, max)
        {
        }

        public double Value { get; set; }

        public DataUnit Unit { get; set; }

        public bool Hidden { get; set; }

        public double Minimum { get { return minimum; } }

        public double Maximum { get { return maximum; } }

        public static implicit operator double(OptimizationParameter p)
        {
            return p.Value;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
