namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    using Jalvono.MAX.Common.Data;

    /// <summary>
    /// One value (a number) found in a paragraph of a document, with the text around it and the
    /// nugget that tags it. The document-specific part selects and reads the value.
    /// </summary>
    public abstract class ParagraphNumberItemBase
    {
        /// <summary>
        /// The value as it is shown in the document.
        /// </summary>
        public abstract string Value { get; set; }

        /// <summary>
        /// The text of the paragraph around the value.
        /// </summary>
        public string ValueContext { get; set; }

        /// <summary>
        /// The position of the value in <see cref="ValueContext"/>.
        /// </summary>
        public int ValuePosition { get; set; }

        /// <summary>
        /// The text around the value with the value left out, to find the value again after it
        /// changed.
        /// </summary>
        public NumericContextTemplate StructuralContext { get; set; }

        /// <summary>
        /// The nugget that tags the value, if any.
        /// </summary>
        public DocumentNuggetFolioCache MyNuggetFolioCache { get; set; }

        /// <summary>
        /// Selects the value in the document.
        /// </summary>
        public abstract void SelectValue();

        /// <summary>
        /// Takes the value from the current selection of the document.
        /// </summary>
        public abstract void ResetValue();
    }
}
