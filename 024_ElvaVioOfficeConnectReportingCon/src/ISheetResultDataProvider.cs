using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// This class contains sheet result data that can be queried for each cell address of the sheet.
    /// </summary>
    public interface ISheetResultDataProvider
    {
        /// <summary>
        /// Gets a value indicating whether defaults should be considered when gathering sheet result data at the given address.
        /// </summary>
        /// <param name="cellAddress">Address to query.</param>
        /// <returns>Returns true if defaults should be considered, false otherwise.</returns>
        bool ShouldIncludeDefaults(CellAddress cellAddress);

        /// <summary>
        /// Gets the required defaults for the provided cell address.
        /// </summary>
        /// <param name="cellAddress">Address to query.</param>
        /// <returns>Returns the full set of required defaults, including defaults specified on the sheet.</returns>
        ReportCriteria GetRequiredDefaults(CellAddress cellAddress);
    }
}
