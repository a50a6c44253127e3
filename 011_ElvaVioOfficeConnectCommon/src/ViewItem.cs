namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.Text.Json.Serialization;
    using ElvaVio.Common;

    #region Type ViewItem<T>

    /// <summary>
    /// Represents a named view item with an associated value.
    /// </summary>
    /// <typeparam name="T">The type of value that the view item represents.</typeparam>
    public class ViewItem<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewItem&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ViewItem(string name)
        {
            // The name is mandatory and fixed for the item's lifetime.
            this.Name = Throw.IfNullOrEmpty(name, nameof(name));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewItem&lt;T&gt;" /> class.
        /// </summary>       
        /// <param name="name">The name of the view item. Cannot be null or empty.</param>
        /// <param name="value">The value of the view item. Cannot be null.</param>       
        public ViewItem(string name, T value) : this(name)
        {
            // This overload rejects a null value. The name-only constructor leaves Value at its
            // default.
            this.Value = Throw.IfNull(value, nameof(value));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewItem&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="other">Existing view item, the values of which to import</param>
        public ViewItem(ViewItem<T> other)
        {
            // Copies every property, including Value by assignment. A reference-type Value is
            // shared with the source, not cloned.
            Throw.IfNull(other, nameof(other));
            this.Name = other.Name;
            this.Value = other.Value;
            this.Description = other.Description;
            this.IsInjected = other.IsInjected;
            this.ItemType = other.ItemType;
            this.ItemTypeDescription = other.ItemTypeDescription;
        }

        /// <summary>
        /// Gets the name of the view item.
        /// </summary>
        /// <value>
        /// The name of the view item.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the associated value of the view item.
        /// </summary>
        /// <value>
        /// The associated value of the view item.
        /// </value>
        [JsonIgnore]
        public T Value { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the view item is injected (implicit within one or more of the elements).
        /// Implicit items usually do not represent actual data locations for import/export operations.
        /// </summary>
        /// <value>
        ///   <c>True</c> if this instance is injected; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>Serialized under the name 'IsImplicit'.</remarks>
        [JsonPropertyName("IsImplicit")]
        public bool IsInjected { get; set; }

        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <value>
        /// Type of the item.
        /// </value>
        public ItemType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the specific type of the item.
        /// </summary>
        /// <value>
        /// The type of the string representation of the item.
        /// </value>     
        public string ItemTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the description of the item.
        /// </summary>
        /// <value>
        /// Description of the item.
        /// </value>        
        public string Description { get; set; }
    }

    #endregion Type ViewItem<T>
}
