/*
 * Drains or probes an async sequence. ToListAsync adds every element to a list. AnyAsync walks the
 * sequence only until the predicate first matches. The shorter overloads forward to the fuller
 * ones, passing CancellationToken.None or an always-true predicate.
 */
namespace ElvaVio.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public static class AsyncEnumerableExtensions
    {
        public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> source)
        {
            return await source.ToListAsync(CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// The token reaches the enumerator through WithCancellation. An empty source gives an
        /// empty list.
        /// </summary>
        public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> source, CancellationToken cancellationToken)
        {
            var result = new List<T>();
            await foreach (T item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                result.Add(item);
            }
            return result;
        }

        public static async Task<bool> AnyAsync<T>(this IAsyncEnumerable<T> source, Func<T, bool> predicate)
        {
            Throw.IfNull(source, nameof(source));
            Throw.IfNull(predicate, nameof(predicate));

            // Enumerating by hand lets the loop stop at the first match. The finally block
            // disposes the enumerator on an early return, on an exception and at the end of the
            // sequence. An empty source returns false.
            var enumerator = source.GetAsyncEnumerator();
            try
            {
                while (await enumerator.MoveNextAsync())
                {
                    var current = enumerator.Current;
                    if (predicate(current))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    await enumerator.DisposeAsync();
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the source has at least one element, reading no more than one.
        /// </summary>
        public static async Task<bool> AnyAsync<T>(this IAsyncEnumerable<T> source)
        {
            return await source.AnyAsync(_ => true).ConfigureAwait(false);
        }
    }
}
