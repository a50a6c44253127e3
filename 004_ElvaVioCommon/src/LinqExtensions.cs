using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for sequences.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// True when <paramref name="source"/> is null or holds no items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// True when <paramref name="source"/> holds two items or more; only the first two are read.
        /// </summary>
        public static bool HasMoreThanOneItem<T>(this IEnumerable<T> source)
        {
            return source.Skip(1).Any();
        }

        /// <summary>
        /// True when <paramref name="source"/> holds exactly one item; only the first two are read.
        /// </summary>
        public static bool HasOnlyOneItem<T>(this IEnumerable<T> source)
        {
            return source.Take(2).Count() == 1;
        }

        /// <summary>
        /// The items of a tree, each followed by its descendants (depth first, in order); a null
        /// child collection counts as none.
        /// </summary>
        public static IEnumerable<T> FlattenTree<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childSelector)
        {
            Throw.IfNull(childSelector, nameof(childSelector));
            foreach (T item in source)
            {
                yield return item;

                IEnumerable<T> children = childSelector(item);
                if (children != null)
                {
                    foreach (T descendant in children.FlattenTree(childSelector))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// The first item of the tree that matches <paramref name="predicate"/>, searching each item
        /// before its descendants (depth first, in order), or the default when none matches.
        /// </summary>
        public static T FirstOrDefaultRecursive<T>(this IEnumerable<T> source, Func<T, bool> predicate, Func<T, IEnumerable<T>> childSelector)
        {
            return source.FlattenTree(childSelector).FirstOrDefault(predicate);
        }

        /// <summary>
        /// The items of <paramref name="source"/> in the order in which they appear in
        /// <paramref name="order"/>; items that <paramref name="order"/> does not hold come last, as
        /// they were.
        /// </summary>
        public static IEnumerable<T> SortBy<T>(this IEnumerable<T> source, IEnumerable<T> order)
        {
            return source.SortBy(order, item => item);
        }

        /// <summary>
        /// The items of <paramref name="source"/> in the order in which their keys appear in
        /// <paramref name="order"/>; items whose key <paramref name="order"/> does not hold come
        /// last, as they were.
        /// </summary>
        public static IEnumerable<T> SortBy<T, TKey>(this IEnumerable<T> source, IEnumerable<TKey> order, Func<T, TKey> keySelector)
        {
            var positions = new Dictionary<TKey, int>();
            int position = 0;
            foreach (TKey key in order)
            {
                if (!positions.ContainsKey(key))
                {
                    positions.Add(key, position);
                }

                position++;
            }

            return source.OrderBy(item => positions.TryGetValue(keySelector(item), out int index) ? index : int.MaxValue);
        }

        /// <summary>
        /// Every combination that takes one item from each sequence, in order; for example
        /// {a, b} and {1, 2} give (a, 1), (a, 2), (b, 1), (b, 2). No sequences give one empty
        /// combination, and an empty sequence gives none.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> result = new[] { Enumerable.Empty<T>() };
            foreach (IEnumerable<T> sequence in sequences)
            {
                IEnumerable<T> items = sequence;
                result = result.SelectMany(combination => items, (combination, item) => combination.Concat(new[] { item }));
            }

            return result;
        }

        /// <summary>
        /// A sequence holding <paramref name="item"/> alone.
        /// </summary>
        public static IEnumerable<T> SingleItemAsEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// True when the keys of the items of <paramref name="source"/> never decrease from one
        /// item to the next, by the default comparer of <typeparamref name="TKey"/>.
        /// </summary>
        public static bool IsInAscendingOrder<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            bool first = true;
            TKey previous = default(TKey);
            foreach (T item in source)
            {
                TKey key = keySelector(item);
                if (!first && comparer.Compare(previous, key) > 0)
                {
                    return false;
                }

                previous = key;
                first = false;
            }

            return true;
        }
    }
}
