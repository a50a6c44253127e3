/*
 * Creates an IUpdateLocationsService for a Document, with an overload that adds a
 * suppressDocumentEvents flag.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations;

using ElvaVio.OfficeConnect.DocumentModel;

public interface IUpdateLocationsServiceFactory
{
	IUpdateLocationsService CreateService(Document document);
	IUpdateLocationsService CreateService(Document document, bool suppressDocumentEvents);
}
