using ValleVik.Common;

namespace ValleVik.Curve
{
    /* Class for handling XML curve files */
    public class XMLFile : CurveFile
    {
    }
}
