// Stand-in for the _Document interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; DocumentClass is the
// in-memory implementation. Only the members the code calls are declared, and Content, which the
// VSTO Document host item (Microsoft.Office.Tools.Word) hands on.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A document.
    /// </summary>
    public interface _Document
    {
        /// <summary>
        /// Gets the application.
        /// </summary>
        Application Application { get; }

        /// <summary>
        /// Gets the window of the document.
        /// </summary>
        Window ActiveWindow { get; }

        /// <summary>
        /// Gets the bookmarks of the document, sorted by name.
        /// </summary>
        Bookmarks Bookmarks { get; }

        /// <summary>
        /// Gets the content controls of the document, in document order.
        /// </summary>
        ContentControls ContentControls { get; }

        /// <summary>
        /// Gets a range over the whole text of the document.
        /// </summary>
        Range Content { get; }

        /// <summary>
        /// Gets the characters of the document.
        /// </summary>
        Characters Characters { get; }

        /// <summary>
        /// Gets the name of the document.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the path and name of the document.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the document has no unsaved change.
        /// </summary>
        bool Saved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether changes are tracked.
        /// </summary>
        bool TrackRevisions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tracked changes are shown.
        /// </summary>
        bool ShowRevisions { get; set; }

        /// <summary>
        /// Gets the protection of the document.
        /// </summary>
        WdProtectionType ProtectionType { get; }

        /// <summary>
        /// Removes the protection of the document.
        /// </summary>
        /// <param name="Password">Not used by the stand-in.</param>
        void Unprotect(ref object Password);

        /// <summary>
        /// Protects the document.
        /// </summary>
        /// <param name="Type">The kind of protection.</param>
        /// <param name="NoReset">Not used by the stand-in (it has no form fields to reset).</param>
        /// <param name="Password">Not used by the stand-in.</param>
        /// <param name="UseIRM">Not used by the stand-in.</param>
        /// <param name="EnforceStyleLock">Not used by the stand-in.</param>
        void Protect(WdProtectionType Type, ref object NoReset, ref object Password, ref object UseIRM, ref object EnforceStyleLock);

        /// <summary>
        /// Gets the custom XML parts of the document.
        /// </summary>
        Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; }

        /// <summary>
        /// Clears the list of actions that can be undone.
        /// </summary>
        void UndoClear();

        /// <summary>
        /// Saves the document.
        /// </summary>
        void Save();

        /// <summary>
        /// Closes the document, unless a handler of the application's DocumentBeforeClose cancels it.
        /// </summary>
        /// <param name="SaveChanges">Not used by the stand-in (it keeps no files).</param>
        /// <param name="OriginalFormat">Not used by the stand-in.</param>
        /// <param name="RouteDocument">Not used by the stand-in.</param>
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);

        /// <summary>
        /// Makes the document the active document.
        /// </summary>
        void Activate();
    }
}
