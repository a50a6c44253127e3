using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using Microsoft.Office.Core;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Tests
{
    /// <summary>
    /// The report kept in a workbook, and taken out of it.
    /// </summary>
    public class WorkbookClientTests
    {
        /// <summary>
        /// Removing the report from the workbook takes out the document, its sheets, their
        /// locations and the location map, and the keys that made them report sheets; a new report
        /// can then be started in the workbook.
        /// </summary>
        [Fact]
        public async Task RemovingTheReportLeavesAPlainWorkbook()
        {
            var bench = new Bench();
            var document = new Document();
            await bench.Book.SetDocumentIdAsync(document.Id);
            var sheet = document.AddSheet("Sheet1", bench.SheetInfo.SheetKey);
            await bench.Book.GetDataStoreClient<Document>().StoreContentAsync(document);
            await (await bench.Book.GetDataStoreClientAsync<Sheet>(sheet.Id)).StoreContentAsync(sheet);
            await bench.StoreAsync(bench.Cell(2, 2));

            await bench.Book.RemoveDocumentContentAsync(document);

            var workbook = bench.Application.ActiveWorkbook;
            Assert.Empty(await bench.Book.GetSheetIdsAsync());
            Assert.Equal(new[] { "Sheet1" }, workbook.Worksheets.Cast<Microsoft.Office.Interop.Excel.Worksheet>().Select(w => w.Name));
            Assert.Empty(workbook.CustomXMLParts.Cast<CustomXMLPart>().Where(p => p.XML.Contains("<document") || p.XML.Contains("AdaptiveCompressedXml")));
            Assert.Empty(((DocumentPropertiesClass)workbook.CustomDocumentProperties).Cast<DocumentProperty>());
            Assert.NotEqual(document.Id, (await new DocumentManager().GetOrCreateDocumentAsync(bench.Book)).Id);
        }
    }
}
