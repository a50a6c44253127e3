using System;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.Connection
{
    /// <summary>
    /// A meta data for representing a list value in a <see cref="ConnectionInfo"/>.
    /// </summary>
    /// <typeparam name="TValue">The type of the value item.</typeparam>
    /// <typeparam name="TDisplay">The type of the display item.</typeparam>
    public class ListConnectionPropertyMetaData<TValue, TDisplay> : ValueConnectionPropertyMetadata<ListItem<TValue, TDisplay>>
        where TValue : IEquatable<TValue>
    {
        /// <summary>
        /// Gets the source items.
        /// </summary>
        public ListItemCollection<TValue, TDisplay> Items { get; }

        /// <summary>
        /// Gets the string value for this metadata.
        /// </summary>
        public override string StringValue => this.Value?.Value?.ToString();

        /// <summary>
        /// Creates a new instance of <see cref="ListConnectionPropertyMetaData{TValue,TDisplay}"/>.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="displayLabel">The display name.</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel) :
            base(propertyKey, displayLabel, byPassValidation: false)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ListConnectionPropertyMetaData{TValue,TDisplay}"/>.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="displayLabel">The display name.</param>
        /// <param name="description">The description.</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, string description)
            : base(propertyKey, displayLabel, description, byPassValidation: false)
        {
            this.Description = description;
        }

        /// <summary>
        /// Creates a new instance of <see cref="ListConnectionPropertyMetaData{TValue,TDisplay}"/>.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="displayLabel">The display name.</param>
        /// <param name="items">The source items.</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, ListItemCollection<TValue, TDisplay> items) :
            this(propertyKey, displayLabel)
        {
            // Items is required by this constructor and the four-argument one.
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// Creates a new instance of <see cref="ListConnectionPropertyMetaData{TValue,TDisplay}"/>.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="displayLabel">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="items">The source items.</param>
        public ListConnectionPropertyMetaData(string propertyKey, string displayLabel, string description, ListItemCollection<TValue, TDisplay> items)
            : this(propertyKey, displayLabel, description)
        {
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// Returns true if the value is empty; caused by the value being null or the inner value being null.
        /// </summary>
        /// <returns>True if the value is empty.</returns>
        public override bool IsValueNullOrEmpty()
        {
            // Empty when nothing is selected or when the selected item's value is null.
            return this.Value == null || this.Value.Value == null;
        }

        /// <summary>
        /// Performs data validation.
        /// </summary>
        /// <returns>Async operation.</returns>
        public override Task CheckForErrors()
        {
            // Base checks run first, and the list check then adds to the same errors.
            base.CheckForErrors();

            if (this.Items != null && !this.Items.Contains(this.Value))
            {
                this.AddError(Strings.ItemNotInList);
            }

            // All checks here run synchronously, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
