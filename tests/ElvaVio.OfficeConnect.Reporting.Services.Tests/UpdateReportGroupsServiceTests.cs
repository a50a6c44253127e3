/*
 * Builds an UpdateReportGroupsService from only a document manager, a data session and a
 * spreadsheet application client, and checks that UpdateGroups on a workbook with one report sheet
 * finishes with no report messages.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Tests
{
    /// <summary>
    /// Update Groups refreshes the locations of each report sheet before it updates the groups.
    /// </summary>
    public class UpdateReportGroupsServiceTests
    {
        [Fact]
        public void UpdateGroupsWorksWithTheServiceBuiltWithoutALocationsService()
        {
            var documentManager = new DocumentManager();
            var document = new Document();
            documentManager.Add(document);
            document.AddSheet("Sheet1").AddDefinition(new ReportSheetDefinition());
            var locationManager = new LocationManager(Stand<ICellReferenceInfoDataSource>.Of());
            // The lambda answers by member name: GetDocumentId gives the document added above, so
            // the service can find Sheet1 and its ReportSheetDefinition in documentManager, and
            // the FullName and LocationManager getters give a workbook name and the location
            // manager built above; it returns null for every other member.
            var book = Stand<IWorkbookClient>.Of((name, args) =>
                name == nameof(IWorkbookClient.GetDocumentId) ? document.Id
                : name == "get_FullName" ? "Book1"
                : name == "get_LocationManager" ? (object)locationManager
                : null);
            var dataSession = new DataSession(new DataInstance(new StringIdentity("Instance"), "Instance", 0), Stand<IInstanceDataProvider>.Of());
            var service = new UpdateReportGroupsService(documentManager, dataSession, Stand<ISpreadsheetApplicationClient>.Of());

            UpdateGroupsResult result = service.UpdateGroups(book);

            Assert.Empty(result.ReportMessages);
        }
    }
}
