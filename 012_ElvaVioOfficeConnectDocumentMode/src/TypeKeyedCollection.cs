using System;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Holds definitions keyed by their type, so that a document or sheet keeps at most one
    /// definition of each type.
    /// </summary>
    /// <typeparam name="T">The definition type.</typeparam>
    internal class TypeKeyedCollection<T> : KeyedCollection<Type, T> where T : class
    {
        /// <summary>
        /// Returns the item stored under <paramref name="type"/>, or null if there is none.
        /// </summary>
        /// <param name="type">The type of the item.</param>
        /// <returns>The item, or null if the collection holds no item of that type.</returns>
        public T GetValue(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return this.Contains(type) ? this[type] : null;
        }

        /// <summary>
        /// Extracts the key from the specified item: its type.
        /// </summary>
        /// <param name="item">The item from which to extract the key.</param>
        /// <returns>The type of the item.</returns>
        protected override Type GetKeyForItem(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.GetType();
        }
    }
}
