using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Controls enablement logic for Hide and Show suppression.
    /// </summary>
    public class ReportSuppressionFeature : IFeatureEnablement
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly IDocumentManager documentManager;
        private readonly bool isEnableSuppression; // Used to determine if this object should represent EnableSuppression or DisableSuppression.

        // Holds onto whether or not we've checked that the workbook is a reporting workbook.
        private bool isReportingBook = false;

        /// <summary>
        /// Constructs a new instance of the <see cref="ReportSuppressionFeature"/> type.
        /// </summary>
        /// <param name="workbookClient">The workbook client to use for the initial check.</param>
        /// <param name="isEnableSuppression">Whether or not the represented enablement logic is for Enable or Disable suppression.</param>
        public ReportSuppressionFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager, bool isEnableSuppression)
        {
            this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.isEnableSuppression = isEnableSuppression;
        }

        /// <summary>
        /// Gives the identifier for enabling or disabling suppression based on the value of isEnableSuppression
        /// from the constructor.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (!isEnableSuppression)
                {
                    return SwitchableFeature.DisableSuppression.ToFeatureKey();
                }

                return SwitchableFeature.EnableSuppression.ToFeatureKey();
            }
        }

        /// <summary>
        /// No current profile associated features.
        /// </summary>
        public IEnumerable<string> AssociatedFeatures => Array.Empty<string>();

        /// <summary>
        /// Feature is depending on whether or not we are a reporting book and our suppression is on or off.
        /// </summary>
        /// <returns>True when the active book is a reporting book and based on enable suppression we're either hidden or not hidden.</returns>
        public async Task<bool> IsEnabledAsync()
        {
            if (!isReportingBook)
            {
                // Only a true result is cached. A false result is checked again on each call, so a
                // workbook that later becomes a reporting workbook is picked up.
                isReportingBook = await workbookClient.IsReportingWorkbookAsync().ConfigureAwait(false);
            }

            var enabled = false;

            if (isReportingBook)
            {
                // The document is looked up on every call so the hidden state is current.
                var document = documentManager.GetDocument(await workbookClient.GetDocumentIdAsync().ConfigureAwait(false));
                bool areLocationsHidden = false;

                // With no document, locations count as not hidden, so only enable-suppression can
                // be offered.
                if (document != null)
                {
                    areLocationsHidden = document.GetDefinition<DocumentModel.ReportDocumentDefinition>().AreLocationsHidden;
                }

                // The two instances are complementary. When locations are hidden, the enable
                // instance gives false and the disable instance gives true; when they are shown,
                // the results swap.
                enabled = isEnableSuppression ? !areLocationsHidden : areLocationsHidden;
            }

            return enabled;
        }
    }
}
