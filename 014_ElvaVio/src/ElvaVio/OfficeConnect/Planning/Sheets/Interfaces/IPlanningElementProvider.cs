/*
 * Exports planning metadata through an IConnectionInfoProvider: instances, and, by instance code,
 * versions, sheets, levels, accounts and secured dimensions. It also sends cell values for one
 * sheet location and reads formula values back. ExportInstances' updateLastActive flag defaults to
 * true, and the sheetId for ExportLevels may be null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.Planning.Client.ExportPlanningSheets;
using Instance = ElvaVio.Common.Instance;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface IPlanningElementProvider
    {
        IEnumerable<Instance> ExportInstances(IConnectionInfoProvider provider, bool updateLastActive = true);
        Collection<Version> ExportVersions(string instanceCode, IConnectionInfoProvider provider);
        Collection<ElvaVio.Planning.Client.ExportPlanningSheets.Sheet> ExportSheets(string instanceCode, IConnectionInfoProvider provider, SheetRequestType sheetRequestType, string version, string level);
        Collection<Level> ExportLevels(string instanceCode, IConnectionInfoProvider provider, string versionId, int? sheetId);
        Collection<Account> ExportAccounts(string instanceCode, IConnectionInfoProvider provider, int sheetId);
        ICollection<SecuredDimension> ExportSecuredDimensions(string instanceCode, SecuredDimensionsFilterByType filterBy, IConnectionInfoProvider provider);

        /// <summary>
        /// CsvUpdate and GetFormulaValue take the same location arguments: version, serial,
        /// instance code, sheet, level, account and view mode, plus the cells. One returns a
        /// CellValueUpdateResponse and the other a string.
        /// </summary>
        CellValueUpdateResponse CsvUpdate(string versionId, IConnectionInfoProvider provider, string serial, string instanceCode,
            string sheetId, string levelId, string accountId, ViewMode viewMode, IEnumerable<Cell> cells);

        string GetFormulaValue(string versionId, IConnectionInfoProvider provider, string serial, string instanceCode, string sheetId, string levelId, 
            string accountId, ViewMode viewMode, IEnumerable<Cell> cells);

        /// <summary>
        /// Takes the planning client's Instance type and returns the ElvaVio.Common Instance that
        /// the alias names. The two types differ, so a conversion goes through here.
        /// </summary>
        IEnumerable<Instance> GetAvailableInstances(IEnumerable<ElvaVio.Planning.Client.Instance> instances);
    }
}
