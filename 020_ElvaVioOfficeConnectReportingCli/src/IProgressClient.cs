using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Client for reporting the progress of an operation
    /// </summary>
    public interface IProgressClient : IProgress<ProgressStatus>
    {
        /// <summary>
        /// The current status of the progress
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Send a sequence of progress updates in a single operation
        /// </summary>
        void Report(IEnumerable<ProgressStatus> values);

        /// <summary>
        /// Signal that the operation has finished
        /// </summary>
        void Finish();

        /// <summary>
        /// Return true if the client has been cleared or is otherwise ready to proceed with an update.
        /// </summary>
        /// <returns>True if the client is ready to proceed</returns>
        Task WaitForReady();
    }
}
