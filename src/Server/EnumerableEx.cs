/*
 * Pairs two sequences element by element up to the end of the longer one, handing the selector a
 * default value in place of whichever one has run out.
 */
using System;
using System.Collections.Generic;

namespace Server
{
    public static class EnumerableEx
    {
        /// <summary>
        /// Like Enumerable.Zip, but runs to the end of the longer sequence; the shorter one is
        /// padded with default values.
        /// </summary>
        public static IEnumerable<TR> ZipAll<T1, T2, TR>(IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TR> selector)
        {
            using (IEnumerator<T1> first_enumerator = first.GetEnumerator())
            using (IEnumerator<T2> second_enumerator = second.GetEnumerator())
            {
                bool first_has = first_enumerator.MoveNext();
                bool second_has = second_enumerator.MoveNext();
                // Example: first [1, 2, 3] and second ["a"] yield selector(1, "a"), selector(2,
                // null), selector(3, null); the loop ends only when both are exhausted.
                while (first_has || second_has)
                {
                    yield return selector(first_has ? first_enumerator.Current : default(T1),
                                          second_has ? second_enumerator.Current : default(T2));
                    // An enumerator that has reported its end is not advanced again, so its flag
                    // stays false.
                    if (first_has)
                        first_has = first_enumerator.MoveNext();
                    if (second_has)
                        second_has = second_enumerator.MoveNext();
                }
            }
        }
    }
}
