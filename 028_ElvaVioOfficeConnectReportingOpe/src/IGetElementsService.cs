namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Service to start the background threads that get elements from the server
    /// </summary>
    public interface IGetElementsService
    {
        /// <summary>
        /// Unlike OnError and Canceled, this event passes plain EventArgs, so handlers get no
        /// details about the failure.
        /// </summary>
        event EventHandler UnexpectedError;
        event EventHandler<GetElementsErrorEventArgs> OnError;
        /// <summary>
        /// Raised on cancellation; errors come through the other two events.
        /// </summary>
        event EventHandler<GetElementsCanceledEventArgs> Canceled;

        /// <summary>
        /// Get all the data elements for defining the report for a workbook.
        /// </summary>
        /// <param name="workbookIdentity">Workbook identity that specifies which client to getElements with.</param>
        /// <param name="dataSession">Session for getElements.</param>
        /// <returns>Results of the report elements.</returns>
        Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession);

        /// <summary>
        /// Get all the data elements for defining the report for a workbook.
        /// </summary>
        /// <param name="workbookIdentity">Workbook identity that specifies which client to getElements with.</param>
        /// <param name="dataSession">Session for getElements.</param>
        /// <param name="getElementsOption">Option that specified what to getElements from the service.</param>
        /// <returns>Results of the report elements.</returns>
        Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption);
    }
}
