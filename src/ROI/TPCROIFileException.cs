/*
 * Exception type that only passes its message to JALTETORException.
 */
using ValleVik.Common;

namespace ValleVik.ROI
{
    public class TPCROIFileException:JALTETORException
    {
        public TPCROIFileException(string message) : base(message) { }
    }
}
