using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// Represents a result set of keyed results.
    /// </summary>
    /// <typeparam name="TIdentifier">The type for the identifier.</typeparam>
    /// <typeparam name="TResult">The type for the results.</typeparam>
    public interface IKeyedResult<TIdentifier, TResult>
    {
        /// <summary>
        /// Gets all the results in entirety.
        /// </summary>
        IEnumerable<TResult> AllResults { get; }

        /// <summary>
        /// Attempts to get a specific result from the result set.
        /// </summary>
        /// <param name="id">The id of the item to search for.</param>
        /// <param name="result">The result of the search.</param>
        /// <returns>True if the item was found in the result set otherwise false.</returns>
        bool TryGetResult(TIdentifier id, out TResult result);
    }
}
