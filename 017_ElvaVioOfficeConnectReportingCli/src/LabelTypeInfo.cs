using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Represents information about and associated with a label type.
    /// </summary>
    public class LabelTypeInfo
    {
        /// <summary>
        /// Gets the display text for this label type.
        /// </summary>
        public string DisplayText { get; }

        /// <summary>
        /// Gets the unique identifier for this label type.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets the list of <see cref="LabelDefinitionInfo"/> objects belonging to this label type.
        /// </summary>
        public IEnumerable<LabelDefinitionInfo> Labels { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelTypeInfo"/> class.
        /// </summary>
        /// <param name="text">The display text for this label type.</param>
        /// <param name="identifier">The unique identifier for this label type.</param>
        /// <param name="labels">The list of <see cref="LabelDefinitionInfo"/> objects belonging to this label type.</param>
        public LabelTypeInfo(string text, string identifier, IEnumerable<LabelDefinitionInfo> labels)
        {
            // Text, labels and identifier must all be present and non-empty, or the constructor
            // throws.
            DisplayText = Throw.IfNullOrEmpty(text, nameof(text));
            Labels = Throw.IfNullOrEmpty(labels, nameof(labels));
            Identifier = Throw.IfNullOrEmpty(identifier, nameof(identifier));
        }
    }
}
