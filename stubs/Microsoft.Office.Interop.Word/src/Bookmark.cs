// Stand-in for the Bookmark interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; BookmarkClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A named span of a document.
    /// </summary>
    public interface Bookmark
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a range over the bookmark.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets or sets the start position.
        /// </summary>
        int Start { get; set; }

        /// <summary>
        /// Gets or sets the end position.
        /// </summary>
        int End { get; set; }

        /// <summary>
        /// Removes the bookmark; the text stays.
        /// </summary>
        void Delete();
    }
}
