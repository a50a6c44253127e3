using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides the report cells of a Sheet.
    /// </summary>
    public interface IReportCellProvider
    {
        /// <summary>
        /// Gets the cells on a Sheet in identified by a report part.
        /// </summary>
        /// <param name="sheet">The sheet to retrieve cells from.</param>
        /// <returns>Returns the sheet's report cells.</returns>
        IEnumerable<ReportCell> GetReportCells(Sheet sheet);

        /// <summary>
        /// Gets the cells on a Sheet in identified by a report part.
        /// </summary>
        /// <param name="sheet">The sheet to retrieve cells from.</param>
        /// <param name="locations">The report locations for the sheet</param>
        /// <param name="existingParts">List of parts already created for this sheet.</param>
        /// <returns>Returns the sheet's report cells.</returns>
        IEnumerable<ReportCell> GetReportCells(Sheet sheet, IEnumerable<ILocationInfo> locations, IEnumerable<ReportPart> existingParts);

        /// <summary>
        /// Gets the cells on a Sheet in identified by a list of locations.
        /// </summary>
        /// <param name="sheet">The sheet to retrieve cells from</param>
        /// <param name="locations">A list of locations to check.</param>
        /// <returns>Returns the report cells from the locations.</returns>
        IEnumerable<CellAddress> GetReportCellAddresses(Sheet sheet, IEnumerable<Location> locations);       
    }
}
