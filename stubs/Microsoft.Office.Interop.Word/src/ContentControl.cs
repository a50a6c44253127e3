// Stand-in for the ContentControl interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ContentControlClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A content control: a tagged span of a document.
    /// </summary>
    public interface ContentControl
    {
        /// <summary>
        /// Gets the identifier, unique in the document.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets a range over the content.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        string Tag { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the content is locked.
        /// </summary>
        bool LockContents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control cannot be deleted.
        /// </summary>
        bool LockContentControl { get; set; }

        /// <summary>
        /// Gets the innermost other content control that holds this one, or <c>null</c>.
        /// </summary>
        ContentControl ParentContentControl { get; }

        /// <summary>
        /// Removes the content control.
        /// </summary>
        /// <param name="DeleteContents"><c>true</c> to delete the content too.</param>
        void Delete(bool DeleteContents = false);
    }
}
