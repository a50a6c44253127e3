/*
 * Saves a report through ApplicationDataStorage.StoreDocumentAsync on a Bench workbook and reads
 * back what was written into it. The test registers a document with a DocumentManager and gives it
 * two report sheets. It then renames one worksheet, deletes the other, stores with or without Save
 * As, and checks the stored document and sheets, the workbook's document id and the manager's
 * registry. The nested classes supply the storage's remaining dependencies, and every member of
 * theirs throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Tests
{
    /// <summary>
    /// When the workbook is saved, the report document and its sheets are stored in it.
    /// </summary>
    public class DocumentStorageTests
    {
        /// <summary>
        /// A sheet takes its worksheet's current name, a sheet whose worksheet was deleted is
        /// dropped, and Save As gives the document a new id in the manager and the workbook.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task TheDocumentAndItsSheetsAreStoredWhenTheWorkbookIsSaved(bool saveAs)
        {
            var bench = new Bench();
            var manager = new DocumentManager();
            // The manager then knows the document under oldId, which is kept to see whether saving
            // changes the id.
            var document = await manager.GetOrCreateDocumentAsync(bench.Book);
            var oldId = document.Id;
            var kept = document.AddSheet("Sheet1", bench.SheetInfo.SheetKey);
            // A second report sheet with its own sheet key, whose worksheet is deleted below.
            var goneInfo = await bench.AddReportSheetAsync("Gone");
            var gone = document.AddSheet("Gone", goneInfo.SheetKey);
            // Puts a location in that sheet's region of the map, so saving runs while the deleted
            // worksheet still has stored locations; nothing below checks them.
            await bench.StoreAsync(bench.Cell(2, 2, goneInfo));
            // Renamed after the sheet was added, so the stored sheet must carry the worksheet's
            // current name.
            bench.Worksheet("Sheet1").Name = "Renamed";
            // The document still lists this sheet; saving is expected to drop it.
            bench.Worksheet("Gone").Delete();
            var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
            var storage = new ApplicationDataStorage(manager, new UnusedDataAccess(), new UnusedUpgrader(), bench.ApplicationClient, new UnusedMessages(), settings);

            await storage.StoreDocumentAsync(bench.Book, saveAs);

            var stored = await bench.Book.GetDataStoreClient<Document>().GetContentAsync();
            // Only the kept sheet's id remains, and the next lines expect the deleted worksheet's
            // sheet to read back as null.
            Assert.Equal(new[] { kept.Id }, stored.SheetIdentities.Select(s => s.Id));
            Assert.Equal("Renamed", (await (await bench.Book.GetDataStoreClientAsync<Sheet>(kept.Id)).GetContentAsync()).Name);
            Assert.Null(await (await bench.Book.GetDataStoreClientAsync<Sheet>(gone.Id)).GetContentAsync());
            Assert.Equal(saveAs, stored.Id != oldId);
            Assert.Equal(stored.Id, await bench.Book.GetDocumentIdAsync());
            // Same, not Equal: the manager holds the very document object created above, under
            // whichever id was stored.
            Assert.Same(document, manager.GetDocument(stored.Id));
            // With Save As the old id is no longer known to the manager; without it the id is
            // unchanged and still registered.
            Assert.Equal(!saveAs, manager.Exists(oldId));
        }

        /// <summary>
        /// Stand in for the parts of the add-in that saving does not reach.
        /// </summary>
        private sealed class UnusedDataAccess : IDataAccessClient
        {
            /// <summary>
            /// Every member throws, so a call to data access while saving would fail the test.
            /// </summary>
            public Task<IInstanceProviderAsync> CreateInstanceProviderAsync() => throw new NotSupportedException();
            public Task<IReportElementAccess> CreateElementAccessAsync() => throw new NotSupportedException();
            public Task<IReportElementAccess> CreateElementAccessAsync(bool ensureLatest) => throw new NotSupportedException();
            public Task<ICalendarElementAccessAsync> CreateCalendarElementAccessAsync() => throw new NotSupportedException();
            public Task<ICalendarInfoProviderAsync> CreateCalendarInfoProviderAsync() => throw new NotSupportedException();
            public Task<ICoordinateActionResultProvider> CreateCoordinateActionResultProviderAsync() => throw new NotSupportedException();
            public Task<DataInstance> GetDataInstanceAsync() => throw new NotSupportedException();
            public Task CleanUp() => throw new NotSupportedException();
        }

        /// <summary>
        /// Throws for every upgrade path, so an upgrade attempted while saving would fail the test.
        /// </summary>
        private sealed class UnusedUpgrader : IDocumentUpgrader
        {
            public DocumentUpgradeResult UpgradeDocument(DataSession dataSession, IUpgradeDocument upgradeDocument) => throw new NotSupportedException();
            public DocumentUpgradeResult UpgradeDocumentContainer(IWorkbookClient workbookClient, Document document) => throw new NotSupportedException();
            public Task<DocumentUpgradeResult> UpgradeDocumentAsync(DataInstance dataInstance, IUpgradeDocument upgradeDocument) => throw new NotSupportedException();
            public Task<DocumentUpgradeResult> UpgradeDocumentContainerAsync(IWorkbookClientAsync workbookClient, Document document) => throw new NotSupportedException();
        }

        /// <summary>
        /// Throws for every message operation, so a message shown while saving would surface as a
        /// failure.
        /// </summary>
        private sealed class UnusedMessages : IReportMessageClient
        {
            public Task DisplayMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages) => throw new NotSupportedException();
            public void Close(Identity workbookIdentity) => throw new NotSupportedException();
            public void CleanUp() => throw new NotSupportedException();
            public void ClearMessages(Identity workbookIdentity) => throw new NotSupportedException();
            public Task AddMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages) => throw new NotSupportedException();
            public Task DisplayExistingMessages(Identity workbookIdentity) => throw new NotSupportedException();
        }
    }
}
