using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Core;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests
{
    /// <summary>
    /// The report document is kept in the workbook as a custom XML part, found again through a
    /// custom property of the workbook; each report sheet is kept compressed in a part of its own,
    /// found through a custom property of the worksheet.
    /// </summary>
    public class DataStoreTests
    {
        /// <summary>
        /// The document stored (twice) in the workbook is read back by a new application client, in
        /// one part; when the workbook lost the property that names the part, the part is found by
        /// its root and the property is set again. Removed, it is gone.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task TheDocumentIsStoredInTheWorkbookAndReadBack(bool propertyLost)
        {
            var bench = new Bench();
            var document = new Document { Name = "First" };
            document.AddSheet("Sheet1", bench.SheetInfo.SheetKey);
            var store = bench.Book.GetDataStoreClient<Document>();
            await store.StoreContentAsync(document);
            document.Name = "Second";
            await store.StoreContentAsync(document);

            var properties = (DocumentPropertiesClass)bench.Application.ActiveWorkbook.CustomDocumentProperties;
            string partId = properties[CustomPropertyNames.CustomXmlPartId].Value.ToString();
            if (propertyLost)
            {
                properties[CustomPropertyNames.CustomXmlPartId].Delete();
            }

            var reader = new ApplicationClient(bench.Application, null, null, null, null, null);
            var read = await ((IWorkbookClientAsync)reader.GetActiveWorkbookClient()).GetDataStoreClient<Document>().GetContentAsync();

            Assert.Equal(document.Id, read.Id);
            Assert.Equal("Second", read.Name);
            Assert.Equal(new[] { bench.SheetInfo.SheetKey }, read.SheetIdentities.Select(s => s.Id));
            Assert.Single(bench.Application.ActiveWorkbook.CustomXMLParts.Cast<CustomXMLPart>(), p => p.XML.Contains("<document"));
            Assert.Equal(partId, properties[CustomPropertyNames.CustomXmlPartId].Value.ToString());

            await store.RemoveContentAsync();
            Assert.Null(await store.GetContentAsync());
            Assert.Empty(bench.Application.ActiveWorkbook.CustomXMLParts.Cast<CustomXMLPart>().Where(p => p.XML.Contains("<document")));
        }

        /// <summary>
        /// A report sheet stored (twice) is read back through its worksheet's property, and, when
        /// its worksheet is gone, by the sheet id the compressed part carries; removed, it is gone.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AReportSheetIsStoredInTheWorkbookAndReadBack(bool worksheetGone)
        {
            var bench = new Bench();
            var document = new Document();
            var sheet = document.AddSheet("Sheet1", bench.SheetInfo.SheetKey);
            var store = await bench.Book.GetDataStoreClientAsync<Sheet>(sheet.Id);
            await store.StoreContentAsync(sheet);
            sheet.Name = "Renamed";
            await store.StoreContentAsync(sheet);
            int parts = bench.Application.ActiveWorkbook.CustomXMLParts.Count;

            if (worksheetGone)
            {
                await (await bench.Book.GetWorksheetClientAsync("Sheet1")).SetSheetIdAsync(System.Guid.Empty);
            }

            var read = await (await bench.Book.GetDataStoreClientAsync<Sheet>(sheet.Id)).GetContentAsync();
            Assert.Equal(sheet.Id, read.Id);
            Assert.Equal("Renamed", read.Name);

            await store.RemoveContentAsync();
            Assert.Null(await store.GetContentAsync());
            Assert.Equal(parts - 1, bench.Application.ActiveWorkbook.CustomXMLParts.Count);
        }
    }
}
