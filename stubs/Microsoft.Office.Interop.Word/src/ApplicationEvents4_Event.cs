// Stand-in for the ApplicationEvents4_Event interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ApplicationClass is
// the in-memory implementation. Only the events the code subscribes to are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The events of the Word application.
    /// </summary>
    public interface ApplicationEvents4_Event
    {
        /// <summary>
        /// Occurs when a document is about to close.
        /// </summary>
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        /// <summary>
        /// Occurs when a document is about to be saved.
        /// </summary>
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
    }
}
