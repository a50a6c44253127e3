using System;
using ElvaVio.Common;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents a connection property used to connect to a data source.
    /// </summary>
    public class ConnectionProperty
    {
        public const string ElementName = "property";
        public const string KeyAttributeName = "key";
        public const string ValueAttributeName = "value";

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Whether this property takes a default value.
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// Constructs a new instance of ConnectionProperty.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ConnectionProperty(string key, string value)
        {
            // Key and Value are never null. The parameter names reported are "key" and "value".
            this.Key = key ?? throw new ArgumentNullException(KeyAttributeName);
            this.Value = value ?? throw new ArgumentNullException(ValueAttributeName);
        }

        /// <summary>
        /// Constructs a new instance of ConnectionProperty.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ConnectionProperty(string key, string value, bool isDefault) :
            this(key, value)
        {
            // IsDefault plays no part in Equals or GetHashCode.
            this.IsDefault = isDefault;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Returns only the value, not the key.
            return this.Value;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as ConnectionProperty;
            if (other == null)
            {
                return false;
            }

            // Ordinal comparison of key and value. GetHashCode combines the same two fields, so
            // equal properties hash alike.
            return this.Key == other.Key && this.Value == other.Value;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.Key, this.Value);
        }
    }
}
