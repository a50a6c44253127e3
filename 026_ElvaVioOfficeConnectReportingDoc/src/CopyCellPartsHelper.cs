using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Copies cell definitions onto every given row or column location, creating one new part per
    /// pair of cell and location.
    /// </summary>
    internal class CopyCellPartsHelper
    {
        private readonly ILocationManager locationManager;
        private readonly string bookName;

        public CopyCellPartsHelper(ILocationManager locationManager, string bookName)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }
            this.bookName = bookName;
        }

        public void CopyCellParts(Guid sheetId, ReportSheetDefinition reportSheetDefinition, IEnumerable<Location> locations, IEnumerable<ReportPart> cellParts)
        {
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(sheetId));
            }

            if (reportSheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(reportSheetDefinition));
            }

            // Nothing to copy is not an error: with no locations or no cells, the method returns
            // without any change.
            if (locations.IsNullOrEmpty() || cellParts.IsNullOrEmpty())
            {
                return;
            }

            // Every target must be a whole row or a whole column, since GetCellOnRowOrColumn only
            // knows how to move a cell along one of them.
            if (locations.Select(l => LocationHelper.GetCellAddress(l)).Any(c => !c.IsRow && !c.IsColumn))
            {
                throw new ArgumentException("Value can only contain row or column locations.", nameof(locations));
            }

            var newLocations = new List<CreateLocationArguments>();
            var createLocationArgsToReportPart = new Dictionary<Guid, ReportPart>();

            foreach (var cellPart in cellParts)
            {
                // Copy to the row first, by pairing each cell with the row
                // Then copy to the column
                // Cartesian join is fine as we are just copying the same cell to every intersection
                foreach (var location in locations)
                {
                    // A new part is made for each pair, so every intersection gets its own Id to
                    // serve as the correlation id.
                    var newPart = new ReportPart(cellPart);

                    createLocationArgsToReportPart.Add(newPart.Id, newPart);
                    newLocations.Add(new CreateLocationArguments(this.GetCellOnRowOrColumn(sheetId, location, cellPart.Location), newPart.Id));
                }
            }

            // One batched call; each result is matched back to its part through the correlation
            // id, not by order.
            var createLocationResults = this.locationManager.CreateLocations(newLocations);

            foreach (var createLocationResult in createLocationResults)
            {
                var newPart = createLocationArgsToReportPart[createLocationResult.CorrelationId];
                // The part only gets its real location and joins the sheet after the location has
                // been created.
                newPart.UpdateLocation(createLocationResult.Location);
                reportSheetDefinition.AddPart(newPart);
            }
        }

        /// <summary>
        /// Retrieves the cell located on the same row or column as the origin location.
        /// e.g. cell origin location (2, 0) - retrieve cell location from a origin location (3,1) would retrieve cell at (2,1) - the origin location on the same row but the column from the origin location
        /// e.g. cell origin location (0, 2) - retrieve cell location from a origin location (1,3) would retrieve cell at (1,2)
        /// </summary>
        /// <param name="sheetId">The sheet id of the cell location</param>
        /// <param name="groupMemberLocation">The location containing either the row or column of the cell location which will be retrieved.</param>
        /// <param name="cellLocation">The original location of the cell location which will be retrieved</param>
        private LocationInfo GetCellOnRowOrColumn(Guid sheetId, Location groupMemberLocation, Location cellLocation)
        {
            var cellAddress = LocationHelper.GetCellAddress(cellLocation);
            var groupMemberAddress = LocationHelper.GetCellAddress(groupMemberLocation);

            // Column 0 marks a row location: the cell keeps its column and takes the row's row,
            // e.g. cell (2, 4) on row (7, 0) becomes (7, 4).
            if (groupMemberAddress.Column == 0) // row
            {
                cellAddress = new CellAddress(groupMemberAddress.Row, cellAddress.Column);
            }
            else if (groupMemberAddress.Row == 0)    // column
            {
                cellAddress = new CellAddress(cellAddress.Row, groupMemberAddress.Column);
            }

            // If neither check matches, the cell's own address is used unchanged.
            return LocationHelper.GetLocationInfo(this.bookName, sheetId, cellAddress);
        }
    }
}
