/*
 * Opens the label definitions dialog for a document and label expression, passing the managers,
 * clients and criteria factory it needs.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ILabelDefinitionsClient
    {
        void ShowDialog(Document document, DocumentManager documentManager, string labelExpression, ISpreadsheetApplicationClient applicationClient, IDataAccessClient dataAccessClient, ICriteriaAccessFactory criteriaAccessFactory);
    }
}
