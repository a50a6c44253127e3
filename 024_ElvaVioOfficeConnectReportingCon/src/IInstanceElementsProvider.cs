using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provider for elements that interacts with the Reporting Data Adapter.
    /// </summary>
    public interface IInstanceElementsProvider
    {
        /// <summary>
        /// Gets the GetElements started event.
        /// </summary>
        event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        /// <summary>
        /// Gets the GetElements finished event.
        /// </summary>
        event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        /// <summary>
        /// Gets the report elements for the given instance and asynchronously notifies when finished.
        /// </summary>
        /// <param name="dataInstance">The data instance for the request.</param>
        /// <param name="getElementsOption">Represents the options for the GetElements call which include priority.</param>
        /// <param name="cancellationToken">Cancellation token for when the get elements task has timed out.</param>
        Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the report elements for the given instance and asynchronously notifies when finished.
        /// </summary>
        /// <param name="dataInstance">The data instance for the request.</param>
        /// <param name="getElementsOption">Represents the options for the GetElements call which include priority.</param>
        /// <param name="checkIfElementsCurrent">Determines whether we should check if the already cached elements currently have all the descendants (including deleted), if so it will just reuse those elements.</param>
        /// <param name="cancellationToken">Cancellation token for when the get elements task has timed out.</param>
        Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, bool checkIfElementsCurrent, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the current instance is still getting elements
        /// </summary>
        bool IsGettingElements(DataInstance dataInstance);

        /// <summary>
        /// Retrieves report elements for the given instance.
        /// </summary>
        /// <param name="dataInstance">The data instance indication which instance to get elements for.</param>
        ReportElementResult GetElements(DataInstance dataInstance);
    }
}
