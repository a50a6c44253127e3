using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Class to control the enablement of Clear Elements.
    /// </summary>
    public class ClearElementsFeature : IFeatureEnablement
    {
        /// <summary>
        /// The key used to identify this feature.
        /// </summary>
        public string Identifier { get; } = SwitchableFeature.ClearElements.ToFeatureKey();
        private readonly IWorkbookClientAsync workbookClient;

        /// <summary>
        /// Constructor used for <see cref="ClearElementsFeature"/>
        /// </summary>
        /// <param name="workbookClient">The workbook client to use for the initial check.</param>
        public ClearElementsFeature(IWorkbookClientAsync workbookClient)
        {
            this.workbookClient = workbookClient;
        }

        /// <summary>
        /// Gets associated features, which will default to an empty array.
        /// </summary>
        public IEnumerable<string> AssociatedFeatures => Array.Empty<string>();

        /// <summary>
        /// Feature is enabled when the currently active sheet is a reporting sheet.
        /// </summary>
        /// <returns>True when the active sheet is a reporting sheet, false otherwise.</returns>
        public async Task<bool> IsEnabledAsync()
        {
            // The active sheet is checked on every call, with no caching, so enablement follows
            // sheet switches.
            return await workbookClient.IsActiveReportingWorksheetAsync().ConfigureAwait(false);
        }
    }
}
