using System;
namespace ElvaVio.Connection
{
    /// <summary>
    /// This class stores metadata for connection properties.
    /// For example this is used to display the editor settings in the connection selector UI.
    /// </summary>
    public class ConnectionPropertyMetadata
    {
        /// <summary>
        /// Gets the display label.
        /// </summary>
        /// <value>The display text.</value>
        public string DisplayLabel { get; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        /// <value>The display order.</value>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="displayLabel">The display label.</param>
        public ConnectionPropertyMetadata(string displayLabel)
        {
            // A label is required. DisplayOrder starts at 0 and is set separately after
            // construction.
            if (string.IsNullOrEmpty(displayLabel))
            {
                throw new ArgumentException("Value can't be null or empty.", "displayLabel");
            }
            
            this.DisplayLabel = displayLabel;
        }
    }
}
