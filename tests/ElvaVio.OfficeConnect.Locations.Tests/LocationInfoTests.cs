/*
 * Tests how location infos and locations behave: turning an address into a cell-reference info,
 * when cell references and sheet infos count as equal, parsing a location kind from text, and the
 * order locations sort in. All cases use one sheet and the book name Book1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Locations.Tests
{
    public class LocationInfoTests
    {
        /// <summary>
        /// Static, shared by every test in the class.
        /// </summary>
        private static readonly SheetInfo Sheet = new SheetInfo(Guid.NewGuid(), 1, "Sheet1");

        /// <summary>
        /// A zero column gives a row, a zero row gives a column, and both set give a cell; in every
        /// case the info has the cell-reference identity and the factory makes a
        /// CellReferenceLocation.
        /// </summary>
        [Theory]
        [InlineData(5, 0, LocationType.Row)]
        [InlineData(0, 3, LocationType.Column)]
        [InlineData(5, 3, LocationType.Cell)]
        public void GetLocationInfo_PointsAReferenceAtTheRowColumnOrCellOfTheAddress(int row, int column, LocationType expected)
        {
            var address = new CellAddress(row, column);

            var info = LocationHelper.GetLocationInfo("Book1", Sheet, address);

            Assert.Equal(LocationInfo.CellReferenceLocationInfoIdentity, info.Identity);
            Assert.Equal(expected, info.GetCellType());
            Assert.Equal(address, info.GetCellAddress());
            Assert.Equal(Sheet, info.GetSheetInfo());
            Assert.IsType<CellReferenceLocation>(LocationFactory.Create(info));
        }

        /// <summary>
        /// Cases 1 to 3 carry keys: same key with a moved row is equal, while a different category
        /// or a different key is not. Cases 4 and 5 have key 0 on both sides and are decided by
        /// row.
        /// </summary>
        [Theory]
        [InlineData(1, 5, "A", 1, 9, "A", true)]   // a stored reference whose cell moved
        [InlineData(1, 5, "A", 1, 5, "B", false)]
        [InlineData(1, 5, "A", 2, 5, "A", false)]
        [InlineData(0, 5, "A", 0, 5, "A", true)]   // not stored: equal places
        [InlineData(0, 5, "A", 0, 6, "A", false)]
        public void CellReferences_AreEqualByKeyOnceStoredAndByPlaceBefore(int key1, int row1, string category1, int key2, int row2, string category2, bool expected)
        {
            // Update sets the info on a location made empty.
            var first = new CellReferenceLocation();
            first.Update(new CellReferenceLocationInfo(key1, new CellLocationInfo(new CellAddress(row1, 2), Sheet, "Book1", new LocationCategory(category1))));
            var second = new CellReferenceLocation();
            second.Update(new CellReferenceLocationInfo(key2, new CellLocationInfo(new CellAddress(row2, 2), Sheet, "Book1", new LocationCategory(category2))));

            Assert.Equal(expected, first.Equals(second));
            // The HashSet check also needs equal locations to give equal hash codes.
            Assert.Equal(expected, new HashSet<Location> { first }.Contains(second));
        }

        /// <summary>
        /// Equal non-zero keys match even under different names; different keys never match. In the
        /// rows where both keys are Guid.Empty, only equal names give equality.
        /// </summary>
        [Theory]
        [InlineData("11111111-1111-1111-1111-111111111111", "Old", "11111111-1111-1111-1111-111111111111", "New", true)] // renamed sheet
        [InlineData("00000000-0000-0000-0000-000000000000", "Sheet1", "00000000-0000-0000-0000-000000000000", "Sheet1", true)]
        [InlineData("11111111-1111-1111-1111-111111111111", "Sheet1", "22222222-2222-2222-2222-222222222222", "Sheet1", false)]
        [InlineData("00000000-0000-0000-0000-000000000000", "Sheet1", "00000000-0000-0000-0000-000000000000", "Sheet2", false)]
        public void SheetInfos_AreEqualByKeyOrWithoutKeyByName(string key1, string name1, string key2, string name2, bool expected)
        {
            var first = new SheetInfo(Guid.Parse(key1), name1);
            var second = new SheetInfo(Guid.Parse(key2), name2);

            Assert.Equal(expected, first == second);
            if (expected)
            {
                // Hash codes are checked only for equal pairs; unequal ones may share a hash.
                Assert.Equal(first.GetHashCode(), second.GetHashCode());
            }
        }

        /// <summary>
        /// Text that is not a number, and the number 9, are both rejected with ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("3", LocationType.Column)]
        [InlineData("6", LocationType.CellReference)]
        [InlineData("x", null)]
        [InlineData("9", null)]
        public void SpreadsheetLocationInfoIdentity_ParsesTheNumberOfAKindAndRoundTripsThroughXml(string text, LocationType? expected)
        {
            if (expected == null)
            {
                Assert.Throws<ArgumentException>(() => new SpreadsheetLocationInfoIdentity(text));
                return;
            }

            var identity = new SpreadsheetLocationInfoIdentity(text);
            Assert.Equal(expected, identity.LocationType);

            // ToXml and FromXml must give back an equal identity with the same hash code.
            var read = SpreadsheetLocationInfoIdentity.FromXml(identity.ToXml());
            Assert.Equal(identity, read);
            Assert.Equal(identity.GetHashCode(), read.GetHashCode());
        }

        [Fact]
        public void Locations_SortRowsThenColumnsThenCellsRowByRow()
        {
            // Each item is placed so that sorting moves it: cell 2:1 and cell 1:2 come last,
            // ordered by row first.
            var cell21 = Create(new CellLocationInfo(new CellAddress(2, 1), Sheet, "Book1", LocationInfo.DefaultLocationCategory));
            var cell12 = Create(new CellLocationInfo(new CellAddress(1, 2), Sheet, "Book1", LocationInfo.DefaultLocationCategory));
            var row2 = Create(new RowLocationInfo(2, Sheet, "Book1"));
            var column1 = Create(new ColumnLocationInfo(1, Sheet, "Book1"));
            // Built through LocationHelper, so this is a cell reference, yet it sorts among the
            // plain cells by its address 1:1.
            var reference11 = LocationFactory.Create(LocationHelper.GetLocationInfo("Book1", Sheet, new CellAddress(1, 1)));
            var list = new List<Location> { cell21, reference11, row2, cell12, null, column1 };

            list.Sort(LocationComparer.Instance);

            // The null entry sorts first, then the whole row, the whole column, and the cells in
            // row order.
            Assert.Equal(new[] { null, row2, column1, reference11, cell12, cell21 }, list);
            Assert.True(row2 < cell12);
            Assert.True(cell21 > reference11);
        }

        /// <summary>
        /// Shortens the factory call for the plain location infos above.
        /// </summary>
        private static Location Create(ILocationInfo info)
        {
            return LocationFactory.Create(info);
        }
    }
}
