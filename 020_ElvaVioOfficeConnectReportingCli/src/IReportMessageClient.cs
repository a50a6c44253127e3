using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Message display is kept per workbook: messages can be added, displayed, cleared or closed
    /// for one identity.
    /// </summary>
    public interface IReportMessageClient
    {
        /// <summary>
        ///  Adds messages and displays them to the report
        /// </summary>
        /// <param name="workbookClient">client to workbook</param>
        /// <param name="reportMessages">report messages to add</param>
        Task DisplayMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages);
        /// <summary>
        /// Closes the messages in the workbook
        /// </summary>
        /// <param name="workbookIdentity">identity of the workbook</param>
        void Close(Identity workbookIdentity);
        /// <summary>
        /// Cleans up all the messages
        /// </summary>
        void CleanUp();
        /// <summary>
        /// Clears and removes all messages from the workbook
        /// </summary>
        /// <param name="workbookIdentity">identity of the workbook</param>
        void ClearMessages(Identity workbookIdentity);
        /// <summary>
        /// Adds messages but does not display them.
        /// </summary>
        /// <param name="workbookClient">client to workbook</param>
        /// <param name="reportMessages">report messages to add</param>
        Task AddMessages(IWorkbookClientAsync workbookClient,
            IEnumerable<ReportMessage> reportMessages);
        /// <summary>
        /// Displays all existing messages from before
        /// </summary>
        /// <param name="workbookIdentity">identity of the workbook</param>
        Task DisplayExistingMessages(Identity workbookIdentity);
    }
}
