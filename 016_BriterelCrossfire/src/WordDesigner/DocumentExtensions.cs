using ElvaVio.Common.Office.Word;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Document = Microsoft.Office.Interop.Word._Document;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Extensions to the VSTO Document Classes
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Gets the container identity of the document.
        /// </summary>
        public static DocumentContainerIdentity GetDocumentContainerIdentity(this Document document)
        {
            // The identity is built from the document window handle, so two documents share an
            // identity only if they share that handle.
            return new DocumentContainerIdentity(((System.IntPtr)document.GetWindowHandle()).ToInt32());
        }
    }
}
