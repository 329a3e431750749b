/*
 * Renders sequences and nested objects as short strings, replacing them with a count summary when
 * they would be too long. DumpSequence limits by item count. DumpObject keeps a running character
 * count through the recursion and turns any non-string enumerable into an array first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ValleVik.Common {
    public static class DumpUtils {

        public static string DumpSequence( IEnumerable items, int max ) {
            if( items == null ) {
                return "NULL";
            }
            int count = 0;
            // The items are enumerated twice, once here just to count them. A negative max
            // disables the limit.
            foreach( object o in items ) {
                count++;
            }
            if( max >= 0 && count > max ) {
                return "Array of " + count + " elements";
            }
            StringBuilder sb = new StringBuilder();
            foreach( object o in items ) {
                sb.Append( o.ToString() + " " );
            }

            if( count > 0 ) {
                // Removes the trailing space left by the loop.
                sb.Remove( sb.Length - 1, 1 ); //last space
            }
            return sb.ToString();
        }
        public static string DumpObject( object obj, int max ) {
            int current = 0;
            return DumpObject( obj, max, ref current );
        }
        /// <summary>
        /// current counts the characters emitted so far across the whole recursion, brackets and
        /// separators included.
        /// </summary>
        private static string DumpObject( object obj, int max, ref int current ) {
            if( obj == null ) {
                return "NULL";
            }
            if( obj is Array ) {
                Array arr = obj as Array;
                int length = arr.GetLength( 0 );
                // Builds per-dimension strides with dimension 0 varying fastest, and grows length
                // to the total element count. For example, a 2x3 array gives strides [1,2] and
                // length 6.
                List<int> stepsList = new List<int>();
                stepsList.Add( 1 );
                if( arr.Rank > 1 ) {
                    for( int i = 1; i < arr.Rank; i++ ) {
                        stepsList.Add( length );
                        length = length * arr.GetLength( i );
                    }
                }

                int[] indexes = new int[arr.Rank];

                StringBuilder builder = new StringBuilder( "[" );
                current++;
                for( int i = 0; i < length; i++ ) {
                    int temp = i;
                    for( int j = arr.Rank - 1; j >= 0; j-- ) {
                        // Splits the flat index into per-dimension indexes, working from the last
                        // dimension down. For example, i=5 with strides [1,2] gives indexes [1,2].
                        indexes[j] = temp / stepsList[j];
                        temp -= indexes[j] * stepsList[j];
                    }
                    string tmp = DumpObject( arr.GetValue( indexes ), max, ref current );
                    // Once the budget is spent, elements are still dumped but their text is
                    // dropped.
                    if( current < max ) {
                        builder.Append( tmp );
                        if( i < length - 1 ) {
                            builder.Append( " " );
                            current++;
                        }
                    }
                }
                builder.Append( "]" );
                current++;

                if( current < max ) {
                    return builder.ToString();
                }
                // Over budget, the whole array collapses to its element count.
                return "Array of length " + length;

            }
            if( obj is IEnumerable && !( obj is string ) ) {
                IEnumerable list = obj as IEnumerable;
                List<object> datum = new List<object>();
                foreach( object o in list ) {
                    datum.Add( o );
                }

                return DumpObject( datum.ToArray(), max, ref current );
            }
            string res = obj.ToString();
            current += res.Length;
            return res;
        }
    }
}
