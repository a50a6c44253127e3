// Stand-in for the Document interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; DocumentClass is the
// in-memory implementation.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A document.
    /// </summary>
    public interface Document : _Document, DocumentEvents2_Event
    {
    }
}
