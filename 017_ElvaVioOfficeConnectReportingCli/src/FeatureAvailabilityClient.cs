using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.WebAssembly;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Feature availability for a ribbon host: the ribbon asks for the enabled state of its
    /// controls itself, so a change of availability (a refresh or an element update starting or
    /// ending) makes it ask again.
    /// </summary>
    public class FeatureAvailabilityClient : FeatureAvailabilityCore
    {
        private readonly ISpreadsheetRibbonClient ribbonClient;

        public FeatureAvailabilityClient(ISpreadsheetRibbonClient ribbonClient)
        {
            this.ribbonClient = Throw.IfNull(ribbonClient, nameof(ribbonClient));
        }

        public override void UpdateAvailability(IEnumerable<string> enabledFeatures, IEnumerable<string> disabledFeatures)
        {
            this.ribbonClient.InvalidateAllControls();
        }
    }
}
