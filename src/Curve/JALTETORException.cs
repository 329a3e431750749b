/*
 * Exception types for TAC table errors and RES file errors, both derived from JALTETORException;
 * each parameterless constructor passes "No message" as its message.
 */
using ValleVik.Common;

namespace ValleVik.Curve
{
    public class TPCTACTableException : JALTETORException
    {
        public TPCTACTableException()
            : base("No message")
        {
        }

        public TPCTACTableException(string message)
            : base(message)
        {
        }
    }

    public class TPCRESFileException : JALTETORException
    {
        public TPCRESFileException()
            : base("No message")
        {
        }

        public TPCRESFileException(string message)
            : base(message)
        {
        }
    }
}
