/*
 * Declares a single telemetry sink, with the same signature as the TrackTelemetry members.
 */
namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public interface ITelemetryTracker
    {
        void TrackTelemetry(ElvaVio.Reporting.DataAdapter.TelemetryData telemetryData);
    }
}
