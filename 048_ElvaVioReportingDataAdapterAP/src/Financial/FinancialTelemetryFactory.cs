/*
 * Turns telemetry data into a request for the planning client. Performance data is copied field by
 * field into a PerformanceRequest, with each result mapped to the client's own result type. Any
 * other kind of data is handed to the base factory unchanged.
 */
using System;
using System.Linq;

using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.Telemetry;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
    internal class FinancialTelemetryFactory : PlanningTelemetryFactory
    {
        public override TelemetryRequest GetTelemetryRequest(TelemetryData telemetryData)
        {
            if (telemetryData == null)
            {
                // Checked here so that null never reaches the base factory through the
                // fall-through below.
                throw new ArgumentNullException(nameof(telemetryData));
            }

            if (telemetryData is TelemetryPerformanceData performanceTelemetryData)
            {
                // CorrelationId is stored as its string form.
                var telemetryRequest = new PerformanceRequest
                {
                    ContainerId = performanceTelemetryData.ContainerId,
                    CorrelationId = performanceTelemetryData.CorrelationId.ToString(),
                    CompanyCode = performanceTelemetryData.CompanyCode,
                    ProductName = performanceTelemetryData.ProductName,
                    Timestamp = performanceTelemetryData.Timestamp,
                    Results = performanceTelemetryData.PerformanceResults.Select(result => 
                        new ElvaVio.Planning.Client.Telemetry.PerformanceResult()
                        {
                            Name = result.Name, 
                            Time = result.Time, 
                            StringResults = result.StringResults, 
                            NumericResults = result.NumericResults
                        })
                };

                return telemetryRequest;
            }
            
            return base.GetTelemetryRequest(telemetryData);
        }
    }
}
