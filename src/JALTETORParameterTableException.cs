using System;
using ValleVik.Common;

namespace ValleVik
{
    namespace Curve
    {
        ///<summary>
        ///Thrown when parameter table operation fails.<br />
        ///<p>Extends {@link JALTETORException JALTETORException}</p>
        ///</summary>
        public class JALTETORParameterTableException : JALTETORException
        {
            ///<summary>Construct an empty exception</summary>
            public JALTETORParameterTableException()
                : base("No message")
            {
            }

            ///<summary>Construct a new exception with a specified error message</summary>
            ///<param name="message">The error message</param>
            public JALTETORParameterTableException(String message)
                : base(message)
            {
            }
        }


    }
}
