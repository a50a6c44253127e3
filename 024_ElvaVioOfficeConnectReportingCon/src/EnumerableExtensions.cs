using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Sequence helpers used by the controller.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Returns the items whose key has not been seen before, in their order; the first item of
        /// each key is kept.
        /// </summary>
        /// <typeparam name="TSource">The item type.</typeparam>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <param name="source">The items.</param>
        /// <param name="keySelector">Gives the key of an item.</param>
        /// <returns>The items with distinct keys.</returns>
        public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            return DistinctIterator();

            IEnumerable<TSource> DistinctIterator()
            {
                var keys = new HashSet<TKey>();
                foreach (var item in source)
                {
                    if (keys.Add(keySelector(item)))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
