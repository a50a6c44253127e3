using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Data Adapter Manager Interface.
    /// </summary>
    public interface IDataAdapterManager
    {
        /// <summary>
        /// Calendar Result Completed
        /// </summary>
        event EventHandler<CalendarResultCompletedEventArgs> CalendarResultCompleted;

        /// <summary>
        /// Credentials Updated.
        /// </summary>
        event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        /// <summary>
        /// Elements Result Completed.
        /// </summary>
        event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        /// <summary>
        /// Get Elements Started.
        /// </summary>
        event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        /// <summary>
        /// Gets supported coordinate actions.
        /// </summary>
        /// <returns>The coordinate actions that are allowed.</returns>
        IEnumerable<CoordinateAction> GetSupportedCoordinateActions();

        /// <summary>
        /// Gets the supported features.
        /// </summary>
        /// <returns>The product features object.</returns>
        ProductFeatures GetSupportedFeatures();

        /// <summary>
        /// Gets the supported instance features async.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>InstanceProductFeatures.</returns>
        Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance);

        /// <summary>
        /// Performs cleanup on the data adapters.
        /// </summary>
        /// <param name="clearSharedCredentials">Flag to control if we should clear shared credentials.</param>
        void CleanUp(bool clearSharedCredentials);

        /// <summary>
        /// Performs cleanup of the data instance's resources in the data adapters.
        /// </summary>
        /// <param name="dataInstance">the DataInstance whose resources we want to clean up.</param>
        void CleanUpInstance(DataInstance dataInstance);

        /// <summary>
        /// Gets the calendars asynchronous.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>CalendarResult.</returns>
        Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance);

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <remarks>
        /// This API call for adaptor is expensive because a list of elements for each dimension have to be retrieved.
        /// The return list of elements from adapter (IEnumerable) should only be enumerated once.  It is a performance issue.
        /// </remarks>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="getElementsOption">The get elements option.</param>
        /// <returns>The list of elements.</returns>
        ReportElementResult GetElements(DataInstance dataInstance, GetElementsOption getElementsOption);

        /// <summary>
        /// Gets the elements asynchronous.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="getElementsOption">The get elements option.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>ReportElementResult.</returns>
        Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the instances.
        /// </summary>
        /// <returns>The datainstances.</returns>
        DataInstanceResult GetInstances();

        /// <summary>
        /// Gets the values asynchronous.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="reportValueRequest">The report value request.</param>
        /// <param name="calendarResult">The calendar result.</param>
        /// <param name="operationToken">The operation token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>ReportValueResult.</returns>
        Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest reportValueRequest, CalendarResult calendarResult, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);

        /// <summary>
        /// Sets the values result.
        /// </summary>
        /// <param name="dataInstance">The data instance to set values against.</param>
        /// <param name="request">The request info.</param>
        /// <param name="calendarResult">The calendar result implemented by the data adapter.</param>
        /// <param name="cancellationToken">The CancellationToken.</param>
        /// <returns>Returns an enumeration of completed sets. Sets that aren't present were not successfully completed.</returns>
        Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the writable coordinates.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="reportRequest">The report request.</param>
        /// <param name="calendarResult">The calendar result.</param>
        /// <param name="operationToken">The operation token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>ReportCoordinateResult.</returns>
        ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest reportRequest, CalendarResult calendarResult, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);

        /// <summary>
        /// Tracks the telemetry data.
        /// </summary>
        /// <param name="telemetryData">The telemetry data.</param>
        void TrackTelemetry(TelemetryData telemetryData);

        /// <summary>
        /// Validates the credential async.
        /// </summary>
        /// <returns>Status of validation.</returns>
        Task<bool> ValidateCredentialAsync();

        /// <summary>
        /// Gets the name of the data source.
        /// </summary>
        /// <returns>DataSorceName as a string.</returns>
        string GetDataSourceName();

        /// <summary>
        /// Gets the adapter title.
        /// </summary>
        /// <returns>The display name of the adapter.</returns>
        string GetAdapterTitle();

        /// <summary>
        /// Gets the model information asynchronous.
        /// </summary>
        /// <param name="elementsVersionId">The elements version id.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>ModelInformation.</returns>
        Task<ModelInformation> GetModelInformationAsync(Identity elementsVersionId, DataInstance dataInstance);

        /// <summary>
        /// Invalidates the credential.
        /// </summary>
        void InvalidateCredential();

        /// <summary>
        /// Gets the adapter settings.
        /// </summary>
        /// <returns>The settings for the data adapter.</returns>
        IReportSettings GetAdapterReportSettings();
    }
}
