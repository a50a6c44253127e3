/*
 * Builds four links from a document's blocks to ranges in two workbooks and checks which blocks
 * BuildLinks keeps when tables or paragraphs are left out, and how DeleteLink removes a range with
 * its last block and a workbook with its last range. Each test makes its own fixture through
 * Links, so deletions in one test never reach another. The test data shows a one-cell range
 * counted as a paragraph and the 4 × 3 range as a table.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Xunit;

namespace Jalvono.MAX.Tests
{
    /// <summary>
    /// The links of a document to its workbooks: which blocks Update Links refreshes (all, tables
    /// only, paragraphs only), and what breaking a link leaves behind.
    /// </summary>
    public sealed class FolioLinksTests
    {
        /// <summary>
        /// Two blocks show the single cell Total of a.xlsx, one block its table Quarters, and one
        /// block the cell Total of b.xlsx.
        /// </summary>
        private static FolioLinks Links()
        {
            var links = new FolioLinks();
            links.AddLink(Workbook("a.xlsx"), Range("Total", 1, 1), "total-1", string.Empty);
            links.AddLink(Workbook("a.xlsx"), Range("Total", 1, 1), "total-2", string.Empty);
            links.AddLink(Workbook("a.xlsx"), Range("Quarters", 4, 3), "quarters", string.Empty);
            links.AddLink(Workbook("b.xlsx"), Range("Total", 1, 1), "other-total", string.Empty);
            return links;
        }

        [Theory]
        [InlineData(false, false, "a.xlsx: total-1 total-2 quarters; b.xlsx: other-total")]
        [InlineData(false, true, "a.xlsx: quarters")]
        [InlineData(true, false, "a.xlsx: total-1 total-2; b.xlsx: other-total")]
        public void Update_links_takes_all_blocks_or_only_the_tables_or_only_the_paragraphs(bool ignoreTables, bool ignoreNaratives, string expected)
        {
            FolioLinks links = Links();

            // BuildLinks returns a separate FolioLinks; the original is checked afterwards to be
            // unchanged.
            FolioLinks built = links.BuildLinks(true, new List<string>(), ignoreTables, ignoreNaratives);

            // Each workbook is rendered as "name: block ids" and the workbooks are joined with ";
            // ", in the order the links were added.
            Assert.Equal(expected, string.Join("; ", built.MyLinks.Select(l => l.MyHeader.ObjectName + ": " + string.Join(" ", l.DestinationLinks.Cast<DestinationWordLinkDetail>().Select(d => d.MyBlockId)))));
            // A built workbook's sources are exactly the distinct sources its blocks use; Distinct
            // is needed because total-1 and total-2 share one Total source.
            Assert.All(built.MyLinks, l => Assert.Equal(l.DestinationLinks.Select(d => d.MySourceLinkId).Distinct().OrderBy(g => g), l.SourceLinks.Select(s => s.MyId).OrderBy(g => g)));
            // The original still holds all four blocks after BuildLinks.
            Assert.Equal(4, links.MyLinks.Sum(l => l.DestinationLinks.Count));
        }

        [Fact]
        public void Breaking_links_drops_a_range_with_its_last_block_and_a_workbook_with_its_last_range()
        {
            FolioLinks links = Links();
            LinkedFolioInfo workbook = links.MyLinks.Single(l => l.MyHeader.ObjectName == "a.xlsx");
            // Three blocks use a range named Total: two in a.xlsx and one in b.xlsx, so the count
            // spans workbooks.
            Assert.Equal(3, links.RangeInUseCount("Total"));

            links.DeleteLink("total-1", workbook.MyId);
            // total-2 still uses the Total source, so it stays.
            Assert.Equal(new[] { "Total", "Quarters" }, workbook.SourceLinks.Cast<SourceExcelLinkDetail>().Select(s => s.MyRangeName));
            Assert.Equal(2, links.RangeInUseCount("Total"));

            links.DeleteLink("total-2", workbook.MyId);
            // With its last block gone, the Total range is dropped from a.xlsx.
            Assert.Equal(new[] { "Quarters" }, workbook.SourceLinks.Cast<SourceExcelLinkDetail>().Select(s => s.MyRangeName));
            Assert.False(links.IsValidBlockId("total-2"));

            links.DeleteLink("quarters", workbook.MyId);
            // Removing the last range of a.xlsx removes the workbook itself.
            Assert.Equal(new[] { "b.xlsx" }, links.MyLinks.Select(l => l.MyHeader.ObjectName));
            Assert.Equal("b.xlsx", links.GetSourceHeader("other-total").ObjectName);
        }

        private static LibraryObjectHeader Workbook(string name)
        {
            return new LibraryObjectHeader { ObjectRelativeLocation = "/data", ObjectName = name, MyObjectType = ObjectType.LocalFolio };
        }

        private static SourceExcelLinkDetail Range(string name, int rows, int columns)
        {
            // The range spans from cell (1, 1) to (rows, columns), so a 1 × 1 range is a single
            // cell.
            return new SourceExcelLinkDetail { MySheetName = "Sales", MyRangeName = name, MyTopLeftAddress = new CellAddress(1, 1), MyBottomRightAddress = new CellAddress(rows, columns) };
        }
    }
}
