/*
 * Maps a telemetry data object to the Planning API request that carries it. Feature and
 * environment data copy their fields into a new request, with the correlation id turned into a
 * string. Performance data yields null, so callers must be ready to send nothing. Any other
 * subtype throws InvalidOperationException.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Planning.Client;
    using System;

    internal class PlanningTelemetryFactory
    {
        public virtual TelemetryRequest GetTelemetryRequest(TelemetryData telemetryData)
        {
            // Null input throws before any type matching is tried.
            if (telemetryData == null)
            {
                throw new ArgumentNullException(nameof(telemetryData));
            }

            // The switch takes the first case whose type pattern matches the runtime type of
            // telemetryData.
            switch (telemetryData)
            {
                case TelemetryFeatureData featureTelemetryData:
                    // PlanningRequestCustomization routes a TelemetryRequest to the app metrics
                    // logs path, so this request goes to that endpoint.
                    return new FeatureRequest()
                    {
                        Timestamp = featureTelemetryData.Timestamp,
                        CompanyCode = featureTelemetryData.CompanyCode,
                        CorrelationId = featureTelemetryData.CorrelationId.ToString(),
                        ProductName = featureTelemetryData.ProductName,
                        ActionOrigin = featureTelemetryData.ActionOrigin,
                        FeatureName = featureTelemetryData.FeatureName,
                    };
                case TelemetryEnvironmentData envData:
                    return new EnvironmentRequest()
                    {
                        Timestamp = envData.Timestamp,
                        CompanyCode = envData.CompanyCode,
                        CorrelationId = envData.CorrelationId.ToString(),
                        ProductName = envData.ProductName,
                        ProductVersion = envData.ProductVersion,
                        OfficeApp = envData.OfficeApp,
                        OfficeVersion = envData.OfficeVersion,
                        WindowsVersion = envData.WindowsVersion,
                        OfficeBitness = envData.OfficeBitness,
                        OfficeChannel = envData.OfficeChannel,
                        InstallationType = envData.InstallationType,
                    };
                // Null here is a normal result, not an error; callers must check it before
                // submitting.
                case TelemetryPerformanceData perfData:
                    // No corresponding API call yet for performance data. Return null for now.
                    return null;
                default:
                    throw new InvalidOperationException($"Unknown TelemetryRequest type provided: {telemetryData.GetType().Name}");
            }
        }
    }
}
