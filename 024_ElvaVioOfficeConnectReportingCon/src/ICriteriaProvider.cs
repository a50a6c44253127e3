using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Interface used to retrieve defaults, workbook criteria, and coordinate properties.
    /// </summary>
    public interface ICriteriaProvider
    {
        /// <summary>
        /// Gets user level default overrides.
        /// </summary>
        /// <value>
        /// The user level default overrides.
        /// </value>
        ReportCriteria UserDefaultCriteria { get; }

        /// <summary>
        /// Gets the workbook criteria.
        /// </summary>
        /// <value>
        /// The workbook criteria.
        /// </value>
        ReportCriteria BookCriteria { get; }

        /// <summary>
        /// Checks whether the context contains the row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>TRUE if it contains, FALSE otherwise.</returns>
        bool DoesContextContainRow(int row);

        /// <summary>
        /// Checks whether the context contains the column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>TRUE if it contains, FALSE otherwise.</returns>
        bool DoesContextContainsColumn(int column);

        /// <summary>
        /// Gets the combined properties for a cell.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>CombinedProperties.</returns>
        Task<CombinedProperties> GetCellPropertiesAsync(Sheet sheet, int row, int column);

        /// <summary>
        /// Gets the combined properties for a location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <param name="getGroupProperties">True to get report group properties for the location.</param>
        /// <param name="getHierarchyInfo">True to get hierarchy information for the location.</param>
        /// <returns>CombinedProperties.</returns>
        Task<CombinedProperties> GetCellPropertiesAsync(Sheet sheet, Location location, bool getGroupProperties, bool getHierarchyInfo);

        /// <summary>
        /// Gets the merged properties for a location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>CoordinateProperties.</returns>
        CoordinateProperties GetProperties(Sheet sheet, Location location);

        /// <summary>
        /// Returns the combined properties for all cells in a sheet.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the criteria for.</param>
        /// <returns>An IEnumerable with properties for each cell</returns>
        IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet);

        /// <summary>
        /// Returns the combined properties for all cells in a row.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the properties flags for.</param>
        /// <param name="row">The row.</param>
        /// <returns>An IEnumerable with properties for each cell</returns>
        IAsyncEnumerable<CombinedProperties> CombinedPropertiesAsync(Sheet sheet, int row);

        /// <summary>
        /// Gets the merged properties for a location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>CoordinateProperties.</returns>
        Task<CoordinateProperties> GetCoordinatePropertiesAsync(Sheet sheet, int row, int column);

        /// <summary>
        /// Gets the merged properties for a location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>CoordinateProperties.</returns>
        CoordinateProperties GetCoordinateProperties(Sheet sheet, Location location);

        /// <summary>
        /// Returns the properties for a list of rows.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the criteria for.</param>
        /// <returns>An IEnumerable with properties for each specified row</returns>
        Task<IEnumerable<CoordinateProperties>> RowPropertiesAsync(Sheet sheet);

        /// <summary>
        /// Returns the properties for a list of columns.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the criteria for.</param>
        /// <returns>An IEnumerable with properties for each specified column</returns>
        Task<IEnumerable<CoordinateProperties>> ColumnPropertiesAsync(Sheet sheet);

        /// <summary>
        /// Returns the properties for a list of cells.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the criteria for.</param>
        /// <returns>An IEnumerable with properties for each specified cell</returns>
        Task<IEnumerable<CoordinateProperties>> CellPropertiesAsync(Sheet sheet);

        /// <summary>
        /// Gets the row properties.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="row">The row.</param>
        /// <returns>CoordinateProperties for the specified location.</returns>
        CoordinateProperties GetRowProperties(Sheet sheet, int row);

        /// <summary>
        /// Checks whether a row with Criteria.
        /// </summary>
        /// <param name="sheet">The sheet to check.</param>
        /// <returns>TRUE if criteria is applied, FALSE otherwise.</returns>
        Task<bool> HasCriteriaAsync(Sheet sheet);

        /// <summary>
        /// Gets the column properties.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="column">The column.</param>
        /// <returns>CoordinateProperties for the specified location.</returns>
        CoordinateProperties GetColumnProperties(Sheet sheet, int column);

        /// <summary>
        /// Returns the criteria for a sheet.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the criteria for.</param>
        /// <returns>A criteria object that contains criteria overrides.</returns>
        ReportCriteria GetSheetCriteria(Sheet sheet);

        /// <summary>
        /// Enables the temporary caching of criteria for the specified sheet.
        /// </summary>
        /// <remarks>
        /// A CriteriaProvider can be used temporarily used as a caching layer for an individual
        /// sheet.
        /// </remarks>
        /// <param name="sheetKey">The key of the sheet to create a context for.</param>
        void EnableCaching(Guid sheetKey);

        /// <summary>
        /// Clears the cache for the specified sheet or all sheet if a<see cref="Sheet.InvalidSheetKey"/> is provided.
        /// </summary>
        /// <param name="sheetKey">The key of the sheet to clear the cache for otherwise <see cref="Sheet.InvalidSheetKey"/> to clear for all sheets.</param>
        void ClearCache(Guid sheetKey);

        /// <summary>
        /// Gets the user default criteria with restricted elements.
        /// </summary>
        /// <param name="reportElementResultProvider">The report element result provider.</param>
        /// <param name="elementHelper">The element helper.</param>
        /// <param name="restrictedTypes">The restricted types.</param>
        /// <returns>Task&lt;ReportCriteria&gt;.</returns>
        Task<ReportCriteria> GetUserDefaultCriteriaWithRestrictedElementsAsync(IReportElementResultProvider reportElementResultProvider, ReportElementHelper elementHelper, IEnumerable<ReportElementType> restrictedTypes);

        /// <summary>
        /// Gets the user default criteria with restricted type elements.
        /// </summary>
        /// <param name="reportElementResultProvider">The report element result provider.</param>
        /// <returns>A ReportCriteria with the user default criteria elements for restricted types (if any).</returns>
        ReportCriteria GetUserDefaultCriteriaWithRestrictedTypeElements(IReportElementResultProvider reportElementResultProvider);

        /// <summary>
        /// Returns the Sheet overrides for in a Sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>A new CoordinateProperties object with the criteria set to the Sheet override.</returns>
        CoordinateProperties GetSheetProperties(Sheet sheet);

        /// <summary>
        /// Returns the hidden defaults for a sheet.
        /// </summary>
        /// <param name="sheet">The sheet we need to get the Properties flags for.</param>
        /// <returns>An CoordinateProperties object that contains all removed defaults.</returns>
        CoordinateProperties GetDefaultsProperties(Sheet sheet);

        /// <summary>
        /// Gets the report element types set in overrides, document criteria and user default overrides.
        /// </summary>
        /// <param name="sheet">The sheet we need to get element types flags for.</param>
        /// <returns>IEnumerable.</returns>
        IEnumerable<ReportElementType> GetReportElementTypes(Sheet sheet);

        /// <summary>
        /// Gets the report element types.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="includeUserDefaults">if set to <c>true</c> [include user defaults].</param>
        /// <param name="includeDocumentCriteria">if set to <c>true</c> [include document criteria].</param>
        /// <returns>IEnumerable&lt;ReportElementType&gt;.</returns>
        IEnumerable<ReportElementType> GetReportElementTypes(Sheet sheet, bool includeUserDefaults, bool includeDocumentCriteria);

    }
}
