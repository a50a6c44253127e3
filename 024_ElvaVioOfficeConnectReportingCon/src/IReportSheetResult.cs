using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Required element types for a sheet request result. 
    /// </summary>
    public interface IReportSheetRequiredTypesResult
    {
        /// <summary>
        /// Unique element type sets that were required when getting the results for the sheet request.
        /// These are used to check instances for validity ([AN-57797][SAQL][DOC-1.5][Work Accounts][Required Axis Types]).
        /// </summary>
        IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets { get; }
    }

    /// <summary>
    /// Holds the results of a Sheet Request.
    /// </summary>
    /// <typeparam name="TValue">Underlying type of the main result.</typeparam>
    public interface IReportSheetResult<TValue> : IReportSheetRequiredTypesResult
    {
        /// <summary>
        /// True if there were no valid request cells. 
        /// Sheets can change after a request has been sent and the request can become invalid.
        /// </summary>
        bool HadNoValidRequests { get; }

        /// <summary>
        /// Gets the result of the main (non-supplimental) value request for this sheet.
        /// </summary>
        ReportResult<TValue> MainValueResult { get; }

        /// <summary>
        /// Restricted Types included in this sheet request. Needed to determine type restrictions for the sheet.
        /// </summary>
        IEnumerable<ReportElementType> RestrictedTypes { get; }

        /// <summary>
        /// The unique key associated with this result.
        /// </summary>
        Guid ResultKey { get; }

        /// <summary>
        /// Intermediate values calculated in ReportResultProcessor.
        /// </summary>
        ISheetRequestValueProcessingData ValueProcessingData { get; }

        /// <summary>
        /// Returns any messages for the sheet.
        /// </summary>
        IEnumerable<ReportMessage> GetMessages();

        /// <summary>
        /// Returns any messages for the given cell.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="column">The column</param>
        IEnumerable<ReportMessage> GetMessages(int row, int column);

        /// <summary>
        /// Checks if the cell or any children for that cell contain errors.
        /// </summary>
        /// <param name="address">The cell address to check.</param>
        /// <param name="cellOnly">Look for messages applied at the cell, exclusive of row or column.</param>
        bool HasError(CellAddress address, bool cellOnly);

        /// <summary>
        /// Checks if the row or any children for that row contain errors.
        /// </summary>
        /// <param name="row">The row property from Cell.</param>
        bool HasError(int row);

        /// <summary>
        /// Get a value for a given range.
        /// </summary>
        /// <param name="cellAddress">The address that the value should be retrieved from</param>
        /// <param name="criteria">A mapping of element identities (instance + element) to element identity.</param>
        /// <returns>Returns the value.</returns>
        TValue GetValue(CellAddress cellAddress, ReportElementCriteria criteria);

        /// <summary>
        /// Apply row and column offsets caused by the existence of empty placeholder rows and columns in the request.
        /// </summary>
        /// <param name="offsets"></param>
        void ApplyOffsets(CellAddressCombinedOffsets offsets);

        /// <summary>
        /// This method gets a data provider that can provide data related to the sheet, at the given address.
        /// </summary>
        ISheetResultDataProvider GetResultDataProvider(DataInstance instance);
    }
}
