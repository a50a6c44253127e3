using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Thrown when a label expression names a label that isn't known.
    /// </summary>
    public class LabelParsingException : Exception
    {
        public LabelParsingException(string message, string label)
            : base(message)
        {
            this.Label = label;
        }

        /// <summary>
        /// Gets the unknown label, with its braces.
        /// </summary>
        public string Label { get; }
    }
}
