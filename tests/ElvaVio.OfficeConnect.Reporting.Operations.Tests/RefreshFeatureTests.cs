/*
 * Builds a document whose one report sheet has a part on row 3, hands the two refresh features a
 * workbook client whose calls are answered by member name, and checks that both features are
 * enabled until the workbook's identity is put into the tracker, and disabled after. The test and
 * both features share the one ConcurrentTracker, and the identity tracked is the same instance the
 * workbook client returns as its Identity.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// Refresh Book and Refresh Sheet are off while a refresh of the workbook runs (the refresh
    /// operation tracks the workbook in the tracker the features are built with).
    /// </summary>
    public class RefreshFeatureTests
    {
        [Fact]
        public async Task RefreshFeaturesAreDisabledWhileTheWorkbookRefreshes()
        {
            var documentManager = new DocumentManager();
            var document = new Document();
            // The workbook client answers GetDocumentIdAsync with this document's id, so the
            // features can find it only because the manager holds it.
            documentManager.Add(document);
            Sheet sheet = document.AddSheet("Sheet1");
            var definition = new ReportSheetDefinition();
            sheet.AddDefinition(definition);
            var location = new CellLocation();
            // The location is set to row 3 of this sheet, so the sheet the features reach holds a
            // report part.
            location.Update(new RowLocationInfo(3, new SheetInfo(sheet.Id, 1, "Sheet1"), "Book1"));
            definition.AddPart(location, new ReportCriteria());

            var identity = new StringIdentity("Book1");
            // Only GetSheetIdAsync is answered, with the document sheet's id; any other call on
            // this worksheet client returns null.
            var worksheet = Stand<IWorksheetClientAsync>.Of((name, args) => name == "GetSheetIdAsync" ? Task.FromResult(sheet.Id) : null);
            // "get_Identity" is the member name of the Identity property's getter; names that are
            // not listed return null.
            var book = Stand<IWorkbookClientAsync>.Of((name, args) =>
                name == "get_Identity" ? identity
                : name == "GetDocumentIdAsync" ? Task.FromResult(document.Id)
                : name == "GetActiveWorksheetClientAsync" ? Task.FromResult(worksheet)
                : name == "GetWorksheetClientsAsync" ? Task.FromResult<IEnumerable<IWorksheetClientAsync>>(new[] { worksheet })
                : (object)null);
            var tracker = new ConcurrentTracker<Identity, CancellationTokenSource>();
            // Both features get the same tracker, so one tracked entry switches both off.
            var features = new RefreshFeature[] { new RefreshBookFeature(book, documentManager, tracker), new RefreshSheetFeature(book, documentManager, tracker) };

            Assert.All(features, feature => Assert.True(feature.IsEnabledAsync().GetAwaiter().GetResult()));
            // A fresh token source is enough; only the presence of the identity in the tracker is
            // checked.
            tracker.Track(identity, new CancellationTokenSource());
            Assert.All(features, feature => Assert.False(feature.IsEnabledAsync().GetAwaiter().GetResult()));
        }
    }
}
