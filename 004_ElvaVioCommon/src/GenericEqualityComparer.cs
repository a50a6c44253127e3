using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// Compares objects by the keys that the given selectors take from them: two objects are equal
    /// when every key is equal.
    /// </summary>
    /// <typeparam name="T">The type of the objects.</typeparam>
    public class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object>[] keySelectors;

        public GenericEqualityComparer(params Func<T, object>[] keySelectors)
        {
            this.keySelectors = Throw.IfNullOrEmpty(keySelectors, nameof(keySelectors));
        }

        public bool Equals(T x, T y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return this.keySelectors.All(selector => object.Equals(selector(x), selector(y)));
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : GeneralUtility.CombineHashCodes(this.keySelectors.Select(selector => selector(obj)));
        }
    }
}
