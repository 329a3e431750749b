/*
 * Combines filters with a logical OR over the list that the base class keeps.
 */
using System.Collections.Generic;

namespace ValleVik.Common {
    public class OrFilter : FilterFilterBase {
        public OrFilter( IEnumerable<IObjectFilter> filters ) : base( filters ) { }
        public OrFilter( params IObjectFilter[] filters ) : base( filters ) { }
        #region IObjectFilter Members

        public override bool Filter( object obj ) {
            // Stops at the first filter that accepts the object. With no filters, nothing passes.
            foreach (IObjectFilter f in filters) {
                if (f.Filter(obj))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
