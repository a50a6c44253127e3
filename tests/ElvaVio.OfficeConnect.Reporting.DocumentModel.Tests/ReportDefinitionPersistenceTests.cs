/*
 * Builds a report document and sheet in memory, with parts whose criteria name mock adapter
 * elements and a group that holds those parts. Each is serialized to XML and read back, as saving
 * and reopening a workbook would do. The reloaded document gets its sheet through a SheetProvider
 * backed by StoredSheet, which only hands out the reloaded sheet. The test checks that the
 * criteria, the group's id and membership, the document's group flag and its instance identity all
 * survive the round trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Tests
{
    public class ReportDefinitionPersistenceTests
    {
        /// <summary>
        /// Row builds locations from this one sheet info both when parts are written and when they
        /// are looked up after reload, so the two sets of locations agree.
        /// </summary>
        private static readonly SheetInfo SheetInfo = new SheetInfo(Guid.NewGuid(), 1, "Report");

        /// <summary>
        /// A report workbook keeps its report definitions when it is saved and opened again: the
        /// parts' criteria (the adapter's element identities, read back through the adapter the
        /// instance names) and the group that holds the parts, on the sheet and in the document.
        /// </summary>
        [Fact]
        public async Task CriteriaAndGroupsOfAReportSheetAreReadBackAsTheyWereWritten()
        {
            // Sets the process-wide loader for document definitions before anything is built or
            // deserialized.
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
            var (instance, elements) = LoadMockData();
            // A parent with at least two children, so each of two rows gets one child.
            var parent = elements.ElementTrees.Single(t => t.Value.Name == "Accounts").Children.First(n => n.Children.Count() >= 2);
            var children = parent.Children.Take(2).Select(n => (ReportElementIdentity)n.Value.Id).ToList();

            var document = new Document { Name = "Book1" };
            var documentDefinition = new ReportDocumentDefinition(new DateTime(2015, 6, 30), new ReportInstanceInfo(instance), new ReportOptions(false));
            document.AddDefinition(documentDefinition);
            var sheet = document.AddSheet("Report");
            var definition = new ReportSheetDefinition();
            sheet.AddDefinition(definition);
            // Child i goes to row 3+i, so the parts sit at rows 3 and 4, each with criteria for a
            // single element.
            var parts = children.Select((child, i) => definition.AddPart(Row(3 + i), new ReportCriteria(instance, child))).ToList();
            // The document definition is passed in, and its HasGroups flag is checked after
            // reload.
            var group = definition.AddGroup(documentDefinition, sheet, instance, parent.Value.Id, children);
            for (int i = 0; i < 2; i++)
            {
                // Each part joins the group under the element set made of its own child.
                group.AddPart(new PrimaryElementSet(new[] { children[i] }), parts[i]);
            }

            // The document and the sheet are round-tripped separately, and the reloaded document
            // is given the reloaded sheet through the provider set below.
            var loaded = RoundTrip(document);
            var provider = new SheetProvider();
            provider.AddSheetXmlDataStoreClient(sheet.Id, new StoredSheet(RoundTrip(sheet)));
            loaded.SetSheetProvider(provider);

            var loadedDefinition = (await loaded.GetSheetAsync(sheet.Id)).GetDefinition<ReportSheetDefinition>();
            for (int i = 0; i < 2; i++)
            {
                // Looked up with a newly built Row location, so the part is found only if a fresh
                // location matches the reloaded one.
                Assert.Equal(new[] { children[i] }, loadedDefinition.GetPart(Row(3 + i)).Criteria.GetElementIdentities(instance));
            }

            var loadedGroup = loadedDefinition.Groups.Single();
            Assert.Equal(group.Id, loadedGroup.Id);
            Assert.Equal(parts.Select(p => p.Id), loadedGroup.Parts.Select(p => p.Id));
            var loadedDocumentDefinition = loaded.GetDefinition<ReportDocumentDefinition>();
            Assert.True(loadedDocumentDefinition.HasGroups);
            Assert.Equal(instance.Id, loadedDocumentDefinition.InstanceInfo.InstanceIdentity);
        }

        /// <summary>
        /// A cell reference location for the row, on the shared sheet info and workbook name.
        /// </summary>
        private static Location Row(int row) => LocationFactory.Create(new CellReferenceLocationInfo(row, new RowLocationInfo(row, SheetInfo, "Book1")));

        /// <summary>
        /// Reaches the mock adapter the way the add-in does: load the adapter definitions, get
        /// adapter 0 without settings, validate a credential, then take the default instance and
        /// its element trees. Each async call is blocked on with GetAwaiter().GetResult().
        /// </summary>
        private static (DataInstance, ReportElementResult) LoadMockData()
        {
            // The loader reads the DataAdapters folder of the working folder (the add-in's folder);
            // the add-in's start-up initializes the definition provider the same way.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            DataAdapterDefinitionProvider.InitializeInstance(new CompositionDataAdapterLoader());
            var adapter = new DataAdapterAccessor(new NoSettings(), new CompositionDataAdapterLoader())
                .GetAdapter(0, new ConnectionInfo(new Uri("http://localhost/mock"), 0), false);
            adapter.ValidateCredentialAsync(new UserCredential("mock.user", "secret")).GetAwaiter().GetResult();
            var instance = adapter.GetDataInstancesAsync().GetAwaiter().GetResult().GetDefaultInstance();
            return (instance, adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Writes the value as text with the project's Xml serializer and reads a new object of
        /// type T back from that text.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var writer = new StringWriter();
            Xml.SerializeData(writer, value);
            return Xml.DeserializeData<T>(new StringReader(writer.ToString()));
        }

        private sealed class NoSettings : IDataAdapterSettingsProviderFactory
        {
            public ISettingsProvider CreateSettingsProvider(int identifier) => null;
        }

        /// <summary>
        /// Serves one fixed sheet to the provider's reads; storing or removing throws, so the test
        /// fails if loading tries to write.
        /// </summary>
        private sealed class StoredSheet : IDataStoreClient<Sheet>
        {
            private readonly Sheet sheet;

            public StoredSheet(Sheet sheet) => this.sheet = sheet;

            public Task<Sheet> GetContentAsync() => Task.FromResult(this.sheet);

            public Sheet GetContent() => this.sheet;

            public Task StoreContentAsync(Sheet content) => throw new NotSupportedException();

            public void StoreContent(Sheet content) => throw new NotSupportedException();

            public Task RemoveContentAsync() => throw new NotSupportedException();

            public void RemoveContent() => throw new NotSupportedException();
        }
    }
}
