// Stand-in for the DocumentEvents2_Event interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; DocumentClass is the
// in-memory implementation. Only the events the code subscribes to are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The events of a document.
    /// </summary>
    public interface DocumentEvents2_Event
    {
        /// <summary>
        /// Occurs when a content control is added to the document.
        /// </summary>
        event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
    }
}
