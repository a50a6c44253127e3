// Stand-in for the ApplicationEvents4_DocumentBeforeCloseEventHandler delegate of the Word primary
// interop assembly (Microsoft.Office.Interop.Word). Word is a host program and cannot run here.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Handles the closing of a document, before it is closed.
    /// </summary>
    /// <param name="Doc">The document.</param>
    /// <param name="Cancel">Set to <c>true</c> to keep the document open.</param>
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
}
