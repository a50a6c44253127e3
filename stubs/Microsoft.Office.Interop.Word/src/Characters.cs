// Stand-in for the Characters interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; CharactersClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The characters of a document.
    /// </summary>
    public interface Characters
    {
        /// <summary>
        /// Gets the number of characters.
        /// </summary>
        int Count { get; }
    }
}
