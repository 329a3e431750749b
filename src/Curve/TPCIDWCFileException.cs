using System;
using ValleVik.Common;

namespace ValleVik.Curve
{
    /// <summary>
    /// Exception class for IDWC files.
    /// </summary>
    public class TPCIDWCFileException : JALTETORException
    {
        /// <summary>
        /// Exception with 'Unknown' error message.
        /// </summary>
        public TPCIDWCFileException()
            : base("No message")
        {
        }

        /// <summary>
        /// Exception with custom error message.
        /// </summary>
        /// <param name="message">error message</param>
        public TPCIDWCFileException(string message)
            : base(message)
        {
        }
    }

}
