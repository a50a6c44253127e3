using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Container for displaying a label definition as text, with restrictions
    /// </summary>
    public class LabelDefinitionInfo
    {
        /// <summary>
        /// Display text
        /// </summary>
        public string DisplayText { get; }

        /// <summary>
        /// The wrapped label definition
        /// </summary>
        public LabelDefinition LabelDefinition { get; }

        /// <summary>
        /// If the label can be applied under the current settings
        /// </summary>
        public bool CanApply { get; }

        /// <summary>
        /// Constructs an instance of the <see cref="LabelDefinitionInfo"/> class
        /// </summary>
        /// <param name="text">Display text</param>
        /// <param name="labelDefinition">The wrapped label definition</param>
        public LabelDefinitionInfo(string text, LabelDefinition labelDefinition) : this(text, labelDefinition, true)
        {
        }

        /// <summary>
        /// Constructs an instance of the <see cref="LabelDefinitionInfo"/> class
        /// </summary>
        /// <param name="text">Display text</param>
        /// <param name="labelDefinition">The wrapped label definition</param>
        /// <param name="canApply">If the label can be applied under the current settings</param>
        public LabelDefinitionInfo(string text, LabelDefinition labelDefinition, bool canApply)
        {
            // Text must be non-empty, and a label with no display text is rejected at
            // construction. The shorter constructor sets CanApply to true.
            DisplayText = Throw.IfNullOrEmpty(text, nameof(text));
            LabelDefinition = Throw.IfNull(labelDefinition, nameof(labelDefinition));
            CanApply = canApply;
        }
    }
}
