using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Modeling component model class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModelAttribute : ModelingAttribute
    {
    }
}
