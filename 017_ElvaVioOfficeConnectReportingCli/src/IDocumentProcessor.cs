/*
 * Declares an internal contract that processes a document against a workbook client asynchronously
 * and yields a DocumentResult.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
   interface IDocumentProcessor
   {
      Task<DocumentResult> ProcessAsync(Document document, IWorkbookClientAsync workbookClient);
   }
}
