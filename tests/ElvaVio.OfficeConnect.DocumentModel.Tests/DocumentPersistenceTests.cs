/*
 * Tests that a document and its sheets survive an XML round trip and that a report sheet
 * definition finds its parts by location as they move. The save-and-load test serializes the
 * document and the sheet apart, then gives the sheet back to the loaded document through a
 * SheetProvider over a read-only store, so GetSheetAsync reads it from there. The other two tests
 * work on a bare ReportSheetDefinition and check GetPart, GetOrCreatePart, UpdateLocation and
 * RemovePart against old and new locations.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;

namespace ElvaVio.OfficeConnect.DocumentModel.Tests
{
    public class DocumentPersistenceTests
    {
        /// <summary>
        /// Static, so every location built in this class points at the same sheet with one key per
        /// run.
        /// </summary>
        private static readonly SheetInfo SheetInfo = new SheetInfo(Guid.NewGuid(), 1, "Report");

        /// <summary>
        /// xUnit makes a new instance for each test, so the loader is set again before every test.
        /// </summary>
        public DocumentPersistenceTests()
        {
            // The Reporting add-in sets this provider at start-up.
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
        }

        /// <summary>
        /// A workbook keeps the document (its sheets by id and name) in one XML part and each
        /// sheet's definitions in another; the sheet's are read when the sheet is first asked for.
        /// </summary>
        [Fact]
        public async Task Document_SavedAndLoaded_KeepsItsSheetsAndTheirPartsAtTheirLocations()
        {
            // A fixed value with whole seconds, compared exactly after the round trip.
            var document = new Document { Name = "Book1", ModifiedDate = new DateTime(2026, 1, 2, 3, 4, 5) };
            var sheet = document.AddSheet("Report");
            var definition = new ReportSheetDefinition();
            sheet.AddDefinition(definition);
            // Two cell references, with keys 7 and 8, over a row and a column, plus a plain cell;
            // the column one carries the highlight category so the loop below can show that
            // categories survive loading.
            var locations = new[]
            {
                LocationFactory.Create(new CellReferenceLocationInfo(7, new RowLocationInfo(4, SheetInfo, "Book1"))),
                LocationFactory.Create(new CellReferenceLocationInfo(8, new ColumnLocationInfo(3, SheetInfo, "Book1", LocationInfo.HighlightCategory))),
                LocationFactory.Create(new CellLocationInfo(new CellAddress(4, 3), SheetInfo, "Book1", LocationInfo.DefaultLocationCategory)),
            };
            // Parts are made in the order of locations, so index i pairs each location with its
            // part in the checks below.
            var parts = locations.Select(l => new ReportPart(l)).ToList();
            parts.ForEach(definition.AddPart);

            // Document and sheet go through separate round trips, as they are kept in separate
            // parts; the loaded document reaches the sheet only through the provider.
            var loaded = RoundTrip(document);
            var storedSheet = RoundTrip(sheet);
            var provider = new SheetProvider();
            // The store is registered under the original sheet id, which the loaded identities
            // must still carry for the lookup to succeed.
            provider.AddSheetXmlDataStoreClient(sheet.Id, new StoredSheet(storedSheet));
            loaded.SetSheetProvider(provider);

            Assert.Equal(document.Id, loaded.Id);
            Assert.Equal("Book1", loaded.Name);
            Assert.Equal(document.ModifiedDate, loaded.ModifiedDate);
            Assert.Equal(new[] { new SheetIdentity("Report", sheet.Id) }, loaded.SheetIdentities);
            var loadedSheet = await loaded.GetSheetAsync(sheet.Id);
            var loadedDefinition = loadedSheet.GetDefinition<ReportSheetDefinition>();
            Assert.NotNull(loadedDefinition);
            // Each part is looked up with the original location object, not the loaded one, so
            // this passes only if locations match by value.
            for (int i = 0; i < locations.Length; i++)
            {
                var part = loadedDefinition.GetPart(locations[i]);
                Assert.NotNull(part);
                Assert.Equal(parts[i].Id, part.Id);
                Assert.Equal(locations[i].LocationInfo.Category, part.Location.LocationInfo.Category);
            }
        }

        [Fact]
        public void PartMovedToAnotherLocation_IsFoundOnlyThereAndLeavesNoPartsOnceRemoved()
        {
            var definition = new ReportSheetDefinition();
            var oldLocation = LocationFactory.Create(new CellLocationInfo(new CellAddress(2, 2), SheetInfo, "Book1", LocationInfo.DefaultLocationCategory));
            var newLocation = LocationFactory.Create(new RowLocationInfo(9, SheetInfo, "Book1"));
            // The definition is empty, so this call creates the part at oldLocation.
            var part = definition.GetOrCreatePart(oldLocation);

            // The definition's lookup must follow the move: the old place gives null, the new one
            // the same instance, and no second entry is left.
            part.UpdateLocation(newLocation);

            Assert.Null(definition.GetPart(oldLocation));
            Assert.Same(part, definition.GetPart(newLocation));
            Assert.Single(definition.GetParts());

            // Clearing the report leaves the sheet without parts, so there is nothing to refresh.
            Assert.True(definition.RemovePart(newLocation));
            Assert.False(definition.HasParts);
        }

        [Fact]
        public void PartMovedOntoAnotherPartsLocation_IsFoundWhereItMovesNext()
        {
            var definition = new ReportSheetDefinition();
            var firstLocation = LocationFactory.Create(new RowLocationInfo(3, SheetInfo, "Book1"));
            var secondLocation = LocationFactory.Create(new RowLocationInfo(4, SheetInfo, "Book1"));
            var thirdLocation = LocationFactory.Create(new RowLocationInfo(6, SheetInfo, "Book1"));
            var part = definition.GetOrCreatePart(firstLocation);
            // A second part already sits at secondLocation before the first one moves onto it.
            definition.GetOrCreatePart(secondLocation);

            part.UpdateLocation(secondLocation);
            part.UpdateLocation(thirdLocation);

            // After moving on to thirdLocation, nothing is expected at secondLocation, even though
            // another part was created there.
            Assert.Same(part, definition.GetPart(thirdLocation));
            Assert.Null(definition.GetPart(secondLocation));
        }

        /// <summary>
        /// Writes the value to a string with Xml.SerializeData and reads a new T back; used for
        /// both the Document and the Sheet.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var writer = new StringWriter();
            Xml.SerializeData(writer, value);
            return Xml.DeserializeData<T>(new StringReader(writer.ToString()));
        }

        /// <summary>
        /// Hands out only the sheet it was given; any store or remove call throws
        /// NotSupportedException, so loading must not write.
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
