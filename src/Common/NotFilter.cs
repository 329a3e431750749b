/*
 * Inverts a single wrapped filter, accepting exactly the objects it rejects.
 */
using System.Collections.Generic;

namespace ValleVik.Common {
    public class NotFilter : IObjectFilter {
        private IObjectFilter filter;
        public NotFilter( IObjectFilter filter ) {
            this.filter = filter;
        }

        #region IObjectFilter Members

        public bool Filter( object obj ) {
            return !filter.Filter( obj );
        }

        #endregion

        #region IObjectFilter Members


        /// <summary>
        /// Calls the wrapped filter directly and negates the result, so the kept items are those it
        /// rejects, in their original order.
        /// </summary>
        public T[] Filter<T>( IEnumerable<T> objects ) {
            List<T> list = new List<T>();
            foreach (T obj in objects) {
                if (!filter.Filter(obj))
                    list.Add(obj);
            }
            return list.ToArray();
        }

        #endregion
    }
}
