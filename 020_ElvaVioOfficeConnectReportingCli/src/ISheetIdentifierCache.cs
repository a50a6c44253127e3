using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Provides mapping between sheet ids and worksheet identifiers for a particular instance of a Spreadsheet client.
    /// </summary>
    public interface ISheetIdentifierCache
    {
        /// <summary>
        /// Atttempts to retrieve the unique worksheet identifier for a particular sheet.
        /// </summary>
        /// <param name="sheetId">The id for assoaciated with a report sheet</param>
        /// <param name="worksheetIdentifier">The unique worksheet identifier</param>
        /// <returns>True if the sheet is found, otherwise false.</returns>
        bool TryGetWorksheetIdentifier(Guid sheetId, out string worksheetIdentifier);

        /// <summary>
        /// Atttempts to retrieve the worksheet name for a particular sheet.
        /// </summary>
        /// <param name="sheetId">The id for assoaciated with a report sheet</param>
        /// <param name="worksheetName">The unique worksheet identifier</param>
        /// <returns>True if the sheet is found, otherwise false.</returns>
        bool TryGetWorksheetName(Guid sheetId, out string worksheetName);

        /// <summary>
        /// Gets all sheet ids stored in the container.
        /// </summary>
        /// <returns>An enumerable set of sheet ids.</returns>
        IEnumerable<Guid> GetSheetIds();
    }
}
