/*
 * Attribute naming an optimization class, allowed once per class.
 */
using System;

namespace ValleVik.Modeling
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OptimizationAttribute:ModelingAttribute
    {
        public OptimizationAttribute() : base() { }
    }
}
