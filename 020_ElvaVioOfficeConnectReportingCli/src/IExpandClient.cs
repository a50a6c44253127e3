using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Used to handle parentAndLevel expansions from the calling site. The expansion type is determined from the return result.
    /// </summary>
    public interface IExpandClient
    {
        /// <summary>
        /// The returned result carries both the expansion type and whether the user cancelled.
        /// </summary>
        ExpandDialogResult GetExpandOptions(ReportCriteria reportCriteria);
    }


    /// <summary>
    /// Provides the result from the Expand Dialog.
    /// </summary>
    public interface IExpandDialogResult<T> where T: ExpandDialogOptions
    {
        /// <summary>
        /// When true, the selected elements and options are not meant to be used.
        /// </summary>
        bool Cancel { get; }

        IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> SelectedElements { get; }

        /// <summary>
        /// Options typed to the concrete expand dialog through the generic parameter.
        /// </summary>
        T SelectedOptions { get; }
    }
}
