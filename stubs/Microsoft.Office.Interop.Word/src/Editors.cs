// Stand-in for the Editors interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; EditorsClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The editors (editable ranges of a protected document) of a range.
    /// </summary>
    public interface Editors
    {
        /// <summary>
        /// Gets the number of editors.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the editor of a user or group.
        /// </summary>
        /// <param name="Index">A <see cref="WdEditorType"/> or a user name.</param>
        /// <returns>The editor.</returns>
        /// <exception cref="System.Runtime.InteropServices.COMException">There is no such editor.</exception>
        Editor Item(object Index);

        /// <summary>
        /// Lets a user or group edit the range of the collection.
        /// </summary>
        /// <param name="EditorID">A <see cref="WdEditorType"/> or a user name.</param>
        /// <returns>The editor.</returns>
        Editor Add(object EditorID);
    }
}
