using System;

namespace ValleVik.Modeling
{
    /// <summary>
    /// Contains parameter list constructed of current parameters in each iteration.
    /// </summary>
    public class IterationEventArgs : EventArgs
    {
        /// <summary>
        /// Current parameters
        /// </summary>
        public ParameterList currentParameters;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentParameters"></param>
        public IterationEventArgs(ParameterList currentParameters)
        {
            // The same parameter list object is stored, not a copy.
            this.currentParameters = currentParameters;
        }
    }
}
