/*
 * Declares the reporting data operations for one instance. The members mirror the
 * IInstanceDataProvider and IInstanceElementsProvider methods but drop their DataInstance
 * argument, because the instance is fixed by the DataInstance property. Calendar and element
 * retrieval are offered in both synchronous and asynchronous forms.
 */
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.Common;
using System.Threading.Tasks;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary> Data access service for a single instance. </summary>
    public interface IInstanceDataAccess
    {
        DataInstance DataInstance { get; }

        ICalendarProvider CalendarProvider { get; }

        Task<ICalendarProvider> GetCalendarProviderAsync();

        Task<bool> CheckSessionAsync();

        Task<ReportElementHelper> CreateElementHelperAsync(bool useRestrictedTypeRollup);

        ReportElementResult GetElements();

        Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync();

        void TrackTelemetry(TelemetryData telemetryData);

        Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, CancellationToken cancellationToken);

        /// <summary>
        /// Only the value and writable-coordinate calls take a DataAdapterOperationToken.
        /// SetValuesAsync takes just a cancellation token.
        /// </summary>
        Task<ReportValueResult> GetValuesAsync(ReportValueRequest valueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);

        Task<SetValuesResult> SetValuesAsync(SetValuesRequest request, CancellationToken cancellationToken);

        ReportCoordinateResult GetWritableCoordinates(ReportRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken);
    }
}
