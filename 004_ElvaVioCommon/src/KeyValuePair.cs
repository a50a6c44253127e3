/*
 * Lets the compiler infer both type arguments, so KeyValuePair.Create("a", 1) yields a
 * KeyValuePair<string, int>.
 */
using System.Collections.Generic;

namespace ElvaVio.Common
{
    public static class KeyValuePair
    {
        public static KeyValuePair<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value)
        {
            return new KeyValuePair<TKey, TValue>(key, value);
        }
    }
}
