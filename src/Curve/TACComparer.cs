/*
 * Declares a table cell exception and a TAC comparer that ranks every pair of TACs as equal and
 * whose default find predicate matches none.
 */
using System;
using System.Collections.Generic;
using ValleVik.Curve;
using ValleVik.Common;

namespace ValleVik.Curve
{
    public class JALTETORTableCellException : JALTETORException
    {
        public JALTETORTableCellException()
            : base("No message")
        {
        }

        public JALTETORTableCellException(string message)
            : base(message)
        {
        }
    }


    public class TACComparer : IComparer<TAC>
    {
        public object FindValue;

        /// <summary>
        /// Explicit implementation, so it is reachable only through an IComparer&lt;TAC&gt;
        /// reference; returning 0 leaves no pair ordered.
        /// </summary>
        int IComparer<TAC>.Compare(TAC pFirstObject, TAC pObjectToCompare)
        {

            return 0;
        }


        /// <summary>
        /// Virtual, so a derived comparer can return a real predicate; this default gives FindNone,
        /// which rejects every TAC.
        /// </summary>
        public virtual Predicate<TAC> GetFindFunction()
        {
            return new Predicate<TAC>(FindNone);
        }

        protected bool FindNone(TAC t)
        {
            return false;
        }


    }
}
