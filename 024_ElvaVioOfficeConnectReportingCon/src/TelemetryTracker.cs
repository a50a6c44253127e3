using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Encapsulates functionality for tracking telemetry for a specific data session.
    /// </summary>
    public class TelemetryTracker : ITelemetryTracker
    {
        /// <summary>
        /// Set once by either constructor and never replaced; it is the tracker's only state, so
        /// every call goes to the same provider.
        /// </summary>
        private readonly IInstanceDataProvider dataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryTracker"/> class.
        /// </summary>
        /// <param name="dataProvider">The data access provider.</param>
        public TelemetryTracker(IInstanceDataProvider dataProvider)
        {
            this.dataProvider = Throw.IfNull(dataProvider, nameof(dataProvider));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryTracker"/> class.
        /// </summary>
        /// <param name="session">The data session that the tracker is scoped to.</param>
        public TelemetryTracker(DataSession session)
        {
            // Only the session's provider is read, once, here. A provider the session takes on
            // later never reaches this tracker.
            Throw.IfNull(session, nameof(session));
            this.dataProvider = session.DataProvider;
        }

        /// <inheritdoc/>
        public void TrackTelemetry(TelemetryData telemetryData)
        {
            // Forwarded unchanged to the provider chosen at construction.
            this.dataProvider.TrackTelemetry(telemetryData);
        }
    }
}
