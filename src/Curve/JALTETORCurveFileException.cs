/*
 * Declares an exception type for curve-file errors, derived from JALTETORException, and three
 * exception types derived from it for particular file kinds, so callers can catch one kind or all
 * curve-file errors. Each has a parameterless constructor passing "No message" and one passing the
 * caller's message.
 */
namespace ValleVik.Curve
{
    class JALTETORCurveFileException : ValleVik.Common.JALTETORException
    {
        public JALTETORCurveFileException()
            : base("No message")
        {
        }

        public JALTETORCurveFileException(string message)
            : base(message)
        {
        }
    }

    class TPCDFTCurveFileException : JALTETORCurveFileException
    {
        public TPCDFTCurveFileException()
            : base("No message")
        {
        }

        public TPCDFTCurveFileException(string message)
            : base(message)
        {
        }
    }

    class TPCIFFileException : JALTETORCurveFileException
    {
        public TPCIFFileException()
            : base("No message")
        {
        }

        public TPCIFFileException(string message)
            : base(message)
        {
        }
    }

    class TPCIDWCFileException : JALTETORCurveFileException
    {
        public TPCIDWCFileException()
            : base("No message")
        {
        }

        public TPCIDWCFileException(string message)
            : base(message)
        {
        }
    }
}
