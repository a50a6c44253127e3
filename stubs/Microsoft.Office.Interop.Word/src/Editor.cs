// Stand-in for the Editor interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; EditorClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// An editable range of a protected document for a user or group.
    /// </summary>
    public interface Editor
    {
        /// <summary>
        /// Removes the editor.
        /// </summary>
        void Delete();
    }
}
