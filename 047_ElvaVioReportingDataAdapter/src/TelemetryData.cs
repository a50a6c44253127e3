using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Base class for telemetry data. Derived classes are expected to define more specific properties
    /// in their constructors from which their instances are created.
    /// </summary>
    public abstract class TelemetryData
    {
        /// <summary>
        /// Initializes the Telemetry Id for this instance to a new <see cref="Guid"/>.
        /// </summary>
        protected TelemetryData()
        {
            // Every record gets a fresh id here; only the performance record replaces it with one
            // the caller supplies.
            CorrelationId = Guid.NewGuid();
        }

        /// <summary>
        /// A string used on the server to determine how to process this telemetry record.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Identify the UI action which caused the request that created the telemetry
        /// </summary>
        public Guid CorrelationId { get; protected set; }

        /// <summary>
        /// The user company code for an EPM user.
        /// </summary>
        public string CompanyCode { get; protected set; }

        /// <summary>
        /// The name of the product reporting the telemetry.
        /// </summary>
        public string ProductName { get; protected set; }

        /// <summary>
        /// The time of day the telemetry was recorded. The <see cref="DateTime.Kind"/>
        /// property of the value should be <see cref="DateTimeKind.Utc"/>.
        /// </summary>
        public DateTime Timestamp { get; protected set; }
    }

    /// <summary>
    /// Environment record: every string argument is required, so a record never carries a null
    /// field.
    /// </summary>
    public class TelemetryEnvironmentData : TelemetryData
    {
        public TelemetryEnvironmentData(
            DateTime timestamp,
            string companyCode,
            string productName,
            string productVersion,
            string windowsVersion,
            string officeApp,
            string officeVersion,
            string officeBitness,
            string officeChannel,
            string installationType)
        {
            // Each null argument throws ArgumentNullException; assignments follow no particular
            // order, so an earlier failure leaves nothing half-built to observe.
            CompanyCode = companyCode ?? throw new ArgumentNullException(nameof(companyCode));
            OfficeApp = officeApp ?? throw new ArgumentNullException(nameof(officeApp));
            OfficeVersion = officeVersion ?? throw new ArgumentNullException(nameof(officeVersion));
            ProductName = productName ?? throw new ArgumentNullException(nameof(productName));
            ProductVersion = productVersion ?? throw new ArgumentNullException(nameof(productVersion));
            // Local and Unspecified kinds are both converted with ToUniversalTime, which treats
            // Unspecified as local time; a value already marked Utc is kept as is.
            Timestamp = timestamp.Kind != DateTimeKind.Utc ? timestamp.ToUniversalTime() : timestamp;
            WindowsVersion = windowsVersion ?? throw new ArgumentNullException(nameof(windowsVersion));
            OfficeBitness = officeBitness ?? throw new ArgumentNullException(nameof(officeBitness));
            OfficeChannel = officeChannel ?? throw new ArgumentNullException(nameof(officeChannel));
            InstallationType = installationType ?? throw new ArgumentNullException(nameof(installationType));
        }

        /// <summary>
        /// Fixed record name the server uses to choose how to process it.
        /// </summary>
        public override string Name => "Environment";
        public string OfficeApp { get; }
        public string OfficeVersion { get; }
        public string WindowsVersion { get; }
        public string ProductVersion { get; }
        public string OfficeBitness { get; }
        public string OfficeChannel { get; }
        public string InstallationType { get; }
    }
}
