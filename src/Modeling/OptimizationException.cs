/*
 * Defines the exception type for optimization failures, carrying a message or "No message".
 */
using ValleVik.Common;

namespace ValleVik.Modeling
{
    public class OptimizationException : JALTETORException
    {

        public OptimizationException()
            : base("No message")
        {
        }

        public OptimizationException(string msg) : base(msg) { }
    }
}
