// Stand-in for the ApplicationEvents4_DocumentBeforeSaveEventHandler delegate of the Word primary
// interop assembly (Microsoft.Office.Interop.Word). Word is a host program and cannot run here.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Handles the saving of a document, before it is saved.
    /// </summary>
    /// <param name="Doc">The document.</param>
    /// <param name="SaveAsUI"><c>true</c> when Word shows the Save As dialog.</param>
    /// <param name="Cancel">Set to <c>true</c> to keep the document from being saved.</param>
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
}
