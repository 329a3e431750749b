using System;

namespace ValleVik.Image
{
    /// <summary>
    /// Identifies if the field is in the input header or not.
    /// </summary>
    class HeaderAttribute : Attribute { }
}
