using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests
{
    /// <summary>
    /// The locations of a report sheet are kept as formulas on the hidden location-map sheet, so
    /// that they follow their cells when the user inserts or deletes rows and columns.
    /// </summary>
    public class CellReferenceTests
    {
        /// <summary>
        /// A stored cell, row and column are found again by key after rows or columns are inserted
        /// or deleted on the report sheet, at their new places; storing a location at the new place
        /// gives back the stored key. A location whose cells are deleted is dropped.
        /// </summary>
        [Theory]
        [InlineData("2:3", true, 6, 3, 7)]
        [InlineData("A:A", true, 4, 4, 5)]
        [InlineData("1:1", false, 3, 3, 4)]
        [InlineData("4:4", false, 0, 3, 4)]
        [InlineData("C:C", false, 4, 0, 5)]
        public async Task StoredLocationsFollowTheirCells(string address, bool insert, int cellRow, int column, int row)
        {
            var bench = new Bench();
            int[] keys = await bench.StoreAsync(bench.Cell(4, 3), bench.Column(3), bench.Row(5));
            Assert.Equal(keys.Length, keys.Distinct().Count());

            var range = bench.Worksheet("Sheet1").Range[address];
            range = char.IsDigit(address[0]) ? range.EntireRow : range.EntireColumn;
            if (insert)
            {
                range.Insert();
            }
            else
            {
                range.Delete();
            }

            var stored = await bench.StoredAsync();
            Assert.Equal(cellRow != 0 && column != 0, stored.Contains(keys[0]));
            Assert.Equal(column != 0, stored.Contains(keys[1]));
            Assert.Equal(row != 0, stored.Contains(keys[2]));
            if (cellRow != 0 && column != 0)
            {
                Assert.Equal(new CellAddress(cellRow, column), stored[keys[0]].CellLocationInfo.CellAddress);
                Assert.Equal(keys[0], (await bench.StoreAsync(bench.Cell(cellRow, column))).Single());
                Assert.Equal(new CellAddress(cellRow, column), (await bench.DataSource.GetLocationAsync(bench.BookName, bench.SheetInfo, keys[0])).CellLocationInfo.CellAddress);
            }

            if (column != 0)
            {
                Assert.Equal(column, stored[keys[1]].CellLocationInfo.CellAddress.Column);
                Assert.Equal(keys[1], (await bench.StoreAsync(bench.Column(column))).Single());
            }

            if (row != 0)
            {
                Assert.Equal(row, stored[keys[2]].CellLocationInfo.CellAddress.Row);
                Assert.Equal(keys[2], (await bench.StoreAsync(bench.Row(row))).Single());
            }

            // A dropped location is not stored again under its old key, and is not found at any address.
            Assert.Equal(stored.Count, (await bench.StoredAsync()).Count);
        }

        /// <summary>
        /// Runs of stored locations to delete: one, gaps, a run, and so many gaps that the map's
        /// delete address is split (it is kept below 255 characters).
        /// </summary>
        public static TheoryData<int, int[]> Deletions => new TheoryData<int, int[]>
        {
            { 5, new[] { 0 } },
            { 5, new[] { 0, 2 } },
            { 5, new[] { 1, 2 } },
            { 5, new[] { 0, 2, 4 } },
            { 120, Enumerable.Range(0, 60).Select(i => i * 2 + 1).Concat(new[] { 118 }).ToArray() },
        };

        /// <summary>
        /// Deleting some of the stored locations takes out only their rows of the map: the others
        /// are still found, by key and by address, and new keys follow the highest given.
        /// </summary>
        [Theory]
        [MemberData(nameof(Deletions))]
        public async Task DeletingStoredLocationsKeepsTheOthers(int count, int[] deleted)
        {
            var bench = new Bench();
            var cells = Enumerable.Range(0, count).Select(i => bench.Cell(2 + i, 2 + (i % 7))).ToArray();
            int[] keys = await bench.StoreAsync(cells);
            var stored = await bench.StoredAsync();

            await bench.DataSource.DeleteLocationsAsync(deleted.Select(i => stored[keys[i]]));

            stored = await bench.StoredAsync();
            for (int i = 0; i < cells.Length; i++)
            {
                bool kept = !deleted.Contains(i);
                Assert.Equal(kept, stored.Contains(keys[i]));
                Assert.Equal(kept, await bench.DataSource.GetLocationAsync(bench.BookName, bench.SheetInfo, cells[i].CellAddress) != null);
                if (kept)
                {
                    Assert.Equal(cells[i].CellAddress, stored[keys[i]].CellLocationInfo.CellAddress);
                }
            }

            Assert.Equal(keys.Max() + 1, (await bench.StoreAsync(bench.Cell(20, 1))).Single());
        }

        /// <summary>
        /// Deleting stored cells and rows in one call, with so many runs that the map's delete
        /// address is split, takes out only their rows of the map.
        /// </summary>
        [Fact]
        public async Task DeletingStoredCellsAndRowsTogetherKeepsTheOthers()
        {
            var bench = new Bench();
            int[] cellKeys = await bench.StoreAsync(Enumerable.Range(0, 60).Select(i => bench.Cell(2 + i, 2)).ToArray());
            int[] rowKeys = await bench.StoreAsync(Enumerable.Range(0, 60).Select(i => bench.Row(2 + i)).ToArray());
            var deleted = cellKeys.Where((k, i) => i % 2 == 0).Concat(rowKeys.Where((k, i) => i % 4 < 2)).ToArray();
            var stored = await bench.StoredAsync();

            await bench.DataSource.DeleteLocationsAsync(deleted.Select(k => stored[k]));

            stored = await bench.StoredAsync();
            foreach (int key in cellKeys.Concat(rowKeys))
            {
                Assert.Equal(!deleted.Contains(key), stored.Contains(key));
            }
        }

        /// <summary>
        /// Each report sheet has its own region of the map and its own keys, whatever its name and
        /// when it is renamed; cleaning up after a report sheet is gone takes out its region only.
        /// </summary>
        [Theory]
        [InlineData("Second", false)]
        [InlineData("Bob's plan", true)]
        public async Task EachReportSheetKeepsItsOwnLocationsUntilItIsGone(string name, bool firstGoes)
        {
            var bench = new Bench();
            var second = await bench.AddReportSheetAsync(name);
            int[] first = await bench.StoreAsync(bench.Cell(2, 2), bench.Cell(3, 2));
            int[] other = await bench.StoreAsync(bench.Cell(2, 2, second), bench.Cell(7, 7, second));
            bench.Worksheet(name).Name = name + " 2";

            Assert.Equal(new[] { 1, 2 }, first);
            Assert.Equal(new[] { 1, 2 }, other);
            Assert.Equal(new CellAddress(7, 7), (await bench.StoredAsync(second))[2].CellLocationInfo.CellAddress);
            Assert.Equal(new CellAddress(3, 2), (await bench.StoredAsync())[2].CellLocationInfo.CellAddress);

            var (gone, kept) = firstGoes ? (bench.SheetInfo, second) : (second, bench.SheetInfo);
            await (await bench.Book.GetWorksheetClientAsync(gone.SheetKey)).SetSheetIdAsync(System.Guid.Empty);
            await bench.DataSource.CleanUpAsync(bench.BookName);

            Assert.Empty(await bench.StoredAsync(gone));
            Assert.Equal(new[] { 1, 2 }, (await bench.StoredAsync(kept)).Select(l => l.Key));
            Assert.Equal(3, (await bench.StoreAsync(bench.Cell(9, 9, kept))).Single());
            Assert.Equal(new CellAddress(9, 9), (await bench.StoredAsync(kept))[3].CellLocationInfo.CellAddress);
        }
    }
}
