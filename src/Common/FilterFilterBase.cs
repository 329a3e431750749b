/*
 * Base for filters that combine other filters. Subclasses decide acceptance over the copied filter
 * list, and the generic overload keeps the objects that pass.
 */
using System.Collections.Generic;

namespace ValleVik.Common {
    public abstract class FilterFilterBase : IObjectFilter {
        #region IObjectFilter Members
        public abstract bool Filter( object obj );
        #endregion
        #region Constructors

        protected List<IObjectFilter> filters = new List<IObjectFilter>();

        protected FilterFilterBase( IEnumerable<IObjectFilter> filters ) {
            // Copies the given filters, so later changes to the caller's sequence do not affect
            // this filter.
            this.filters.AddRange( filters );
        }
        #endregion


        #region IObjectFilter Members


        public T[] Filter<T>( IEnumerable<T> objects ) {
            List<T> list = new List<T>();
            foreach (T obj in objects) {
                if (Filter(obj))
                    list.Add(obj);
            }
            return list.ToArray();
        }

        #endregion
    }
}
