/*
 * Records one feature-usage telemetry event; the constructor rejects a null company code, product
 * name, action origin or feature name, stores the timestamp in UTC, and the record reports itself
 * under the name "Usage".
 */
using System;

namespace ElvaVio.Reporting.DataAdapter
{
    public class TelemetryFeatureData : TelemetryData
    {
        public TelemetryFeatureData(
            DateTime timestamp,
            string companyCode,
            string productName,
            string actionOrigin,
            string featureName)
        {
            ActionOrigin = actionOrigin ?? throw new ArgumentNullException(nameof(actionOrigin));
            CompanyCode = companyCode ?? throw new ArgumentNullException(nameof(companyCode));
            FeatureName = featureName ?? throw new ArgumentNullException(nameof(featureName));
            ProductName = productName ?? throw new ArgumentNullException(nameof(productName));
            // A Local or Unspecified timestamp goes through ToUniversalTime, so Timestamp always
            // holds a Utc value; a Utc value is kept unchanged.
            Timestamp = timestamp.Kind != DateTimeKind.Utc ? timestamp.ToUniversalTime() : timestamp;
        }

        public string ActionOrigin { get; }
        public string FeatureName { get; }
        public override string Name => "Usage";
    }
}
