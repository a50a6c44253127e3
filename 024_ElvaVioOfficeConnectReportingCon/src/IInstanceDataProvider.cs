using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Data service that provides a common data interface with information from the data adapter.
    /// </summary>
    public interface IInstanceDataProvider : IInstanceElementsProvider, IInstanceProvider, IGetInstancesProvider
    {
        /// <summary>
        /// Get event used when credentials are updated.
        /// </summary>
        event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        /// <summary>
        /// Returns whether the user is logged in.
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Calendar manager scoped to the given instance.
        /// </summary>
        CalendarManager GetCalendarManager(DataInstance dataInstance);

        void TrackTelemetry(TelemetryData telemetryData);

        /// <summary>
        /// Unlike the per-instance access service, each call here names the instance it targets.
        /// </summary>
        Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest reportValueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);

        Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the coordinates of the request that accept written values, without writing
        /// anything.
        /// </summary>
        ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest reportRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the feature flags for the instance
        /// </summary>
        Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance);

        /// <summary>
        /// Check if the data instance is already in the InstanceDataCache
        /// </summary>
        bool HasInstanceData(DataInstance dataInstance);

        /// <summary>
        /// Returns whether the current credential is accepted by the data source.
        /// </summary>
        Task<bool> ValidateCredentialAsync();

        string GetDataSourceName();

        string GetAdapterTitle();

        /// <summary>
        /// Invalidates the credentials.
        /// </summary>
        void InvalidateCredential();
        /// <summary>
        /// Feature flags the instance supports, kept apart from the flags the instance reports.
        /// </summary>
        Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance);

        /// <summary>
        /// get IReportSettings
        /// </summary>
        IReportSettings GetReportSettings();

        /// <summary>
        /// Removes data held for a single instance, leaving other instances untouched.
        /// </summary>
        void CleanUpInstance(DataInstance dataInstance);
    }
}
