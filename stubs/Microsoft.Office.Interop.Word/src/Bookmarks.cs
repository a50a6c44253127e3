// Stand-in for the Bookmarks interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; BookmarksClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A set of bookmarks.
    /// </summary>
    public interface Bookmarks : IEnumerable
    {
        /// <summary>
        /// Gets the number of bookmarks.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets a value indicating whether hidden bookmarks (whose names start with '_') are included; it is kept by the document.
        /// </summary>
        bool ShowHidden { get; set; }

        /// <summary>
        /// Adds a bookmark to the document; a bookmark of the same name is moved.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Range">The <see cref="Microsoft.Office.Interop.Word.Range"/> to mark; the selection when left out.</param>
        /// <returns>The bookmark.</returns>
        Bookmark Add(string Name, object Range);
    }
}
