using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents a collection of ConnectionProperties which can be accessed by its subscript, which is the property's key.
    /// </summary>
    public class ConnectionPropertyCollection : KeyedCollection<string, ConnectionProperty>
    {
        #region ctor

        /// <summary>
        /// Constructs a new instance of ConnectionPropertyCollection.
        /// </summary>
        public ConnectionPropertyCollection()
        {
            // no op
        }
        
        /// <summary>
        /// Constructs a new instance of ConnectionPropertyCollection.
        /// </summary>
        /// <param name="properties">Collection of ConnectionProperty to use.</param>
        public ConnectionPropertyCollection(IEnumerable<ConnectionProperty> properties)
        {
            // Keys must be unique, and the default string comparer is case-sensitive. A duplicate
            // key throws ArgumentException, and items with a null or empty key are silently left
            // out.
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            foreach (ConnectionProperty connectionProperty in properties)
            {
                this.Add(connectionProperty);
            }
        }

        #endregion ctor

        /// <summary>
        /// Gets the ConnectionProperty if it exists in the collection, with the
        /// specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>ConnectionProperty if exists, returns null otherwise.</returns>
        public ConnectionProperty GetProperty(string propertyName)
        {
            // Returns null when the key is absent. The lookup dictionary is null while the
            // collection is empty.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Value can't be null or empty.", "propertyName");
            }

            ConnectionProperty foundProperty = null;
            if (this.Dictionary != null)
            {
                this.Dictionary.TryGetValue(propertyName, out foundProperty);
            }

            return foundProperty;
        }

        /// <inheritdoc/>
        protected override void InsertItem(int index, ConnectionProperty item)
        {
            // Null items and items with an empty key are dropped without error, so Count can be
            // lower than the number of items added.
            if (string.IsNullOrEmpty(item?.Key))
            {
                // nothing to do here, the end result would be a nameless property.
                return;
            }

            base.InsertItem(index, item);
        }

        #region KeyedCollection

        /// <inheritdoc/>
        protected override string GetKeyForItem(ConnectionProperty item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // ConnectionProperty.Key is read-only, so the key cannot drift from the lookup
            // dictionary.
            return item.Key;
        }

        #endregion KeyedCollection
    }
}
