using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary> Intermediate values calculated in SheetRequestResultProcessor. </summary>
    public interface ISheetRequestValueProcessingData
    {
        /// <summary>
        /// Defaults that were specified on the sheet.
        /// </summary>
        IEnumerable<ReportElementIdentity> Defaults { get; }

        /// <summary>
        /// Types on rows.
        /// </summary>
        IEnumerable<ReportElementType> DefaultTypesOnRows { get; }

        /// <summary>
        /// Types on columns.
        /// </summary>
        IEnumerable<ReportElementType> DefaultTypesOnColumns { get; }

        /// <summary>
        /// True when the result still needs processing after the value request returns.
        /// </summary>
        bool IsRequiredForPostRequestProcessing { get; }

        /// <summary>
        /// Dictionary of Cell Address to Guid that map how Cells map to value results.
        /// </summary>
        /// <remarks>
        /// This is used during the process of getting values for error processing.
        /// </remarks>
        IDictionary<ElvaVio.OfficeConnect.Common.CellAddress, System.Guid> CellRequestLookup { get; }

        /// <summary>
        /// Request Id that the data adapter used for getting values for the main value request.
        /// </summary>
        System.Guid MainRequestId { get; }

        /// <summary>
        /// Gets the row axis element type.
        /// </summary>
        int RowAxisId { get; }

        /// <summary>
        /// Gets the column axis element type.
        /// </summary>
        int ColumnAxisId { get; }

        /// <summary>
        /// Returns true if the type is configured on the column.
        /// </summary>
        bool IsColumnType(ReportElementType type);

        /// <summary>
        /// Returns True if the type is one of the default element identites on the sheet.
        /// </summary>
        bool IsDefaultType(ReportElementType type);

        /// <summary>
        /// The Unique element type sets that were required when processing the request result.
        /// </summary>
        IEnumerable<RequiredElementTypeSet> UnsatisfiedRequiredElementTypeSets { get; }

        /// <summary>
        /// Gets restricted type element identities with default members.
        /// </summary>
        IEnumerable<ReportElementIdentity> GetRestrictedTypeDefaults();
    }
}
