namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Wraps up sheet identifier data returned from <see cref="ISpreadsheetApplicationClient.GetSheetIdentifiers" />.
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.ISheetIdentifierCache" />
    public sealed class SheetIdentifierCache : ISheetIdentifierCache
    {
        /// <summary>
        /// The sheet identifier map
        /// </summary>
        private readonly Dictionary<Guid, (string WorksheetId, string SheetName)> sheetIdMap = new Dictionary<Guid, (string WorksheetId, string SheetName)>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetIdentifierCache" /> class.
        /// </summary>
        /// <param name="sheetIdentifiers">The sheet identifiers.</param>
        public SheetIdentifierCache(IEnumerable<SheetIdentifierResult> sheetIdentifiers)
        {
            Throw.IfNull(sheetIdentifiers, nameof(sheetIdentifiers));
            // The field initializer's dictionary is replaced here. ToDictionary throws on a
            // duplicate SheetId, so the input must hold each sheet once.
            this.sheetIdMap = sheetIdentifiers.ToDictionary(k => k.SheetId, e => (e.WorksheetId, e.SheetName));
        }

        /// <summary>
        /// Tries to get the worksheet identifier. Fall back is to use sheet name.
        /// </summary>
        /// <param name="sheetId">The sheet identifier.</param>
        /// <param name="worksheetIdentifier">The scenario identifier.</param>
        /// <returns> True if the worksheet identifier was retrieved, otherwise false. </returns>
        public bool TryGetWorksheetIdentifier(Guid sheetId, out string worksheetIdentifier)
        {
            worksheetIdentifier = null;

            // The worksheet id is preferred. The sheet name is the fallback. A known sheet with
            // both empty still returns false.
            if (this.sheetIdMap.TryGetValue(sheetId, out (string WorksheetId, string SheetName) pair))
            {
                if (!string.IsNullOrEmpty(pair.WorksheetId))
                {
                    worksheetIdentifier = pair.WorksheetId;
                    return true;
                }
                else if (!string.IsNullOrEmpty(pair.SheetName))
                {
                    worksheetIdentifier = pair.SheetName;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to get the worksheet name.
        /// </summary>
        /// <param name="sheetId">The sheet identifier.</param>
        /// <param name="worksheetName">Scenario name.</param>
        /// <returns>
        /// True if the scenario has one.
        /// </returns>
        public bool TryGetWorksheetName(Guid sheetId, out string worksheetName)
        {
            worksheetName = null;

            // Only the name is returned here. There is no fallback to the worksheet id.
            if (this.sheetIdMap.TryGetValue(sheetId, out (string WorksheetId, string SheetName) pair) && !string.IsNullOrEmpty(pair.SheetName))
            {
                worksheetName = pair.SheetName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the sheet ids.
        /// </summary>
        /// <returns>The sheet ids.</returns>
        public IEnumerable<Guid> GetSheetIds()
        {
            // This is a live key view of a map that is never changed after construction.
            return this.sheetIdMap.Keys;
        }
    }
}
