/*
 * Presents a list of a base type as a list of a derived type. Each operation passes through to the
 * underlying list, and items are cast on the way out. ListExtensions goes the other way by copying
 * into a new base-typed list.
 */
using System;
using System.Collections.Generic;

namespace ValleVik.Common {
    public class ListAdapter<Tfrom, Tto> : IList<Tfrom> where Tfrom : Tto {
        private IList<Tto> baseList;
        public ListAdapter( IList<Tto> baseList ) {
            this.baseList = baseList;
        }
        #region IList<Tfrom> Members

        public int IndexOf( Tfrom item ) {
            // Items go in as Tto through the conversion that the Tfrom : Tto constraint allows, so
            // writes need no cast.
            return baseList.IndexOf( item );
        }

        public void Insert( int index, Tfrom item ) {
            baseList.Insert( index, item );
        }

        public void RemoveAt( int index ) {
            baseList.RemoveAt( index );
        }

        public Tfrom this[int index] {
            get {
                // The cast fails at run time when the stored item is not a Tfrom.
                return (Tfrom) baseList[index];
            }
            set {
                baseList[index] = value;
            }
        }

        #endregion

        #region ICollection<Tfrom> Members

        public void Add( Tfrom item ) {
            baseList.Add( item );
        }

        public void Clear() {
            baseList.Clear();
        }

        public bool Contains( Tfrom item ) {
            return baseList.Contains( item );
        }

        public void CopyTo( Tfrom[] array, int arrayIndex ) {
            // Copies into a temporary array of the same length at the same offset, then casts
            // every slot from arrayIndex to the end back into the target.
            Tto[] baseArray = new Tto[array.Length];
            baseList.CopyTo( baseArray, arrayIndex);
            for (int i = arrayIndex; i < baseArray.Length; i++) {
                array[i] = (Tfrom) baseArray[i];
            }
        }

        public int Count {
            get { return baseList.Count; }
        }

        public bool IsReadOnly {
            get { return baseList.IsReadOnly; }
        }

        public bool Remove( Tfrom item ) {
            return baseList.Remove( item );
        }

        #endregion

        #region IEnumerable<Tfrom> Members

        /// <summary>
        /// Each item is cast to Tfrom, so enumeration throws for an item that is not a
        /// Tfrom.
        /// </summary>
        public IEnumerator<Tfrom> GetEnumerator() {
            foreach (Tto n in baseList) {
                Tfrom node = (Tfrom) n;
                yield return node;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator returns the base list's items without casting them.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return baseList.GetEnumerator();
        }

        #endregion
    }
}

namespace ValleVik.Common {
    public static class ListExtensions {
        /// <summary>
        /// Copies the list into a new list of the base type, the other direction of ListAdapter.
        /// </summary>
        public static IList<TTo> Cast<TFrom, TTo>( this IList<TFrom> l ) where TFrom : TTo {
            // Copies every item into a new list, so later changes to either list do not affect the
            // other.
            List<TTo> r = new List<TTo>( l.Count );
            foreach ( TFrom f in l ) {
                r.Add( f );
            }
            return r;
        }
    }
}
