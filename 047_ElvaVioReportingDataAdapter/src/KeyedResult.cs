using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A result set whose items are found by key.
    /// </summary>
    /// <typeparam name="TIdentifier">The key type.</typeparam>
    /// <typeparam name="TResult">The item type.</typeparam>
    public sealed class KeyedResult<TIdentifier, TResult> : IKeyedResult<TIdentifier, TResult>
    {
        private readonly Dictionary<TIdentifier, TResult> results = new Dictionary<TIdentifier, TResult>();

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="KeyedResult{TIdentifier, TResult}"/> class.
        /// </summary>
        public KeyedResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyedResult{TIdentifier, TResult}"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="keySelector">Gives the key of an item.</param>
        public KeyedResult(IEnumerable<TResult> items, Func<TResult, TIdentifier> keySelector)
        {
            Throw.IfNull(items, nameof(items));
            Throw.IfNull(keySelector, nameof(keySelector));

            foreach (var item in items)
            {
                this.AddItem(keySelector(item), item);
            }
        }

        /// <inheritdoc />
        public IEnumerable<TResult> AllResults => this.results.Values;

        /// <summary>
        /// Adds or replaces the item of a key.
        /// </summary>
        /// <param name="id">The key.</param>
        /// <param name="result">The item.</param>
        public void AddItem(TIdentifier id, TResult result)
        {
            this.results[id] = result;
        }

        /// <inheritdoc />
        public bool TryGetResult(TIdentifier id, out TResult result)
        {
            return this.results.TryGetValue(id, out result);
        }
    }
}
