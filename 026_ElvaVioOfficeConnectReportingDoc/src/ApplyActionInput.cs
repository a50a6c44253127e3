/*
 * Holds the inputs and counters for an apply action: the chosen entities, the target locations,
 * and several counts. AlignElementsAndLocations makes entities and locations line up when more
 * than one location is targeted. It sorts the locations by cell address, repeats a lone entity
 * across every location, and then, for targets in row 0 or column 0, trims or extends the
 * locations to the entity count. SetCreatedLocations swaps in locations that already exist and
 * marks the input as a report group sub-action. TotalLocationCount is kept apart from
 * Locations.Count, and the code below indexes Locations by it, so the two must agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public sealed class ApplyActionInput
    {
        public IEnumerable<Location> CreatedLocations { get; set; }

        public bool IsReportGroupApplySubAction { get; set; }

        /// <summary>
        /// True only when CreatedLocations is non-null and holds at least one item.
        /// </summary>
        public bool HasCreatedLocations => CreatedLocations?.Any() == true;
        /// <summary>
        /// Replaced as a whole by RepeatEntitiesToMatchLocations; outside callers can only change
        /// its contents.
        /// </summary>
        public IList<EntityIdentityInfo> EntityIdentityInfoList { get; private set; } = new List<EntityIdentityInfo>();
        public List<ILocationInfo> Locations { get; } = new List<ILocationInfo>();
        public int AllowMultiplePerCoordinateCount { get; set; }
        public int PreventMultiplePerCoordinateCount { get; set; }
        public int TotalCount { get; set; }
        public int NonSelectableItemCount { get; set; }
        public int GroupElementCount { get; set; }
        public DataInstance Instance { get; set; }
        public int TotalLocationCount { get; set; }
        public DateTime ReportDate { get; set; }
        public bool IsTimeElement { get; set; }
        public bool MultipleParents { get; set; }
        public Identity FirstSelectedIdentity { get; set; }
        public IReportElementNode FirstSelectedNode { get; set; }
        public IReportElementNode FirstParent { get; set; }


        public void AlignElementsAndLocations(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));

            // With zero or one location, or with no entities, there is nothing to align and the
            // list is left unsorted.
            if (TotalLocationCount <= 1)
                return;

            if (TotalCount == 0)
                return;

            SortLocation();

            RepeatEntitiesToMatchLocations();

            AdjustLocations(bookName);
        }

        public void SetCreatedLocations(IEnumerable<Location> createdLocations)
        {
            IsReportGroupApplySubAction = true;
            CreatedLocations = createdLocations;
            // createdLocations is enumerated here and again below, so a lazy sequence runs twice.
            TotalLocationCount = createdLocations.Count();
            Locations.Clear();
            Locations.AddRange(createdLocations.Select(cl => cl.LocationInfo));
        }

        private void SortLocation()
        {
            // The order is whatever CellAddress.CompareTo defines. AdjustLocations relies on it,
            // treating the first and last entries as the ends of the range.
            Locations.Sort((li, li2) =>
                LocationHelper.GetCellAddress(li).CompareTo(LocationHelper.GetCellAddress(li2)));
        }

        private void RepeatEntitiesToMatchLocations()
        {
            // Example: 1 entity and 4 locations gives 4 references to the same entity, with
            // TotalCount set to 4. AdjustLocations then finds no difference.
            if (TotalCount == 1 && TotalLocationCount > 1)
            {
                var repeatedEntities = Enumerable.Repeat(EntityIdentityInfoList.First(), TotalLocationCount).ToList();
                TotalCount = TotalLocationCount;
                EntityIdentityInfoList = repeatedEntities;
            }
        }

        private void AdjustLocations(string bookName)
        {
            var firstLocationInfo = Locations.First();
            var firstAddress = LocationHelper.GetCellAddress(firstLocationInfo);
            // Trimming or extending applies only when the first sorted location lies in row 0 or
            // column 0.
            if (firstAddress.Column == 0 || firstAddress.Row == 0)
            {
                // Trim example: TotalCount 2 and TotalLocationCount 5 give countDiff -3, so three
                // entries are removed from index 2, leaving the first two.
                var countDiff = TotalCount - TotalLocationCount;
                if (countDiff < 0)
                {
                    var removeCount = Math.Abs(countDiff);
                    var removeIndex = TotalLocationCount - removeCount;
                    Locations.RemoveRange(removeIndex, removeCount);
                    TotalLocationCount = TotalLocationCount - removeCount;
                }
                else
                {
                    // Extend example: the first cell is in row 0, the last is at (0, 4), and
                    // countDiff is 2, so (0, 5) and (0, 6) are appended. When the first cell is
                    // (0, 0), the row-0 branch wins.
                    var lastLocationInfo = Locations[TotalLocationCount - 1];
                    var lastAddress = LocationHelper.GetCellAddress(lastLocationInfo);
                    var sheetInfo = LocationHelper.GetSheetInfo(lastLocationInfo);

                    for (var i = 1; i <= countDiff; i++)
                    {
                        ILocationInfo lInfo = null;
                        if (firstAddress.Row == 0)
                        {
                            lInfo = LocationHelper.GetLocationInfo(bookName, sheetInfo,
                                new CellAddress(0, lastAddress.Column + i));
                        }
                        else if (firstAddress.Column == 0)
                        {
                            lInfo = LocationHelper.GetLocationInfo(bookName, sheetInfo,
                                new CellAddress(lastAddress.Row + i, 0));
                        }

                        if (lInfo != null)
                        {
                            Locations.Add(lInfo);
                            TotalLocationCount++;
                        }
                    }
                }
            }
        }
    }
}
