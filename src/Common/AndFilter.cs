/*
 * Combines filters with a logical AND over the list that the base class keeps.
 */
using System.Collections.Generic;

namespace ValleVik.Common {
    public class AndFilter : FilterFilterBase {
        public AndFilter( IEnumerable<IObjectFilter> filters ) : base( filters ) { }
        public AndFilter( params IObjectFilter[] filters ) : base( filters ) { }
        #region IObjectFilter Members

        /// <summary>
        /// Stops at the first filter that rejects the object. With no filters, every object passes.
        /// </summary>
        public override bool Filter( object obj ) {
            foreach (IObjectFilter f in filters) {
                if (!f.Filter(obj))
                    return false;
            }
            return true;
        }

        #endregion
    }
}
