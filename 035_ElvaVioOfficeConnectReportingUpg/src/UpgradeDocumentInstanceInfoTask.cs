/*
 * Version 25, revision 0 upgrade that writes the data session's data instance into the report
 * definition as its instance info, if the definition has none yet. The method logs the document
 * name and version first, and the result set is empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using ElvaVio.Common;
    using Controller;
    using DocumentModel;
    using ReportDefinitionManager;

    /// <summary>
    /// Upgrade task to upgrade instance info in report document.
    /// </summary>
    [Export(typeof(IDocumentUpgradeTask))]
    internal class UpgradeDocumentInstanceInfoTask : IDocumentUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 25;

        /// <inheritdoc />
        public int? AppliesToRevision => 0;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IUpgradeDocument upgradeDocument, DataSession dataSession)
        {
            // Only upgradeDocument is checked here, and dataSession is read only when the
            // definition lacks instance info.
            if (upgradeDocument == null)
            {
                throw new ArgumentNullException(nameof(upgradeDocument));
            }

            Logger.WriteInformation($"Updating report document to include instance info for {upgradeDocument.Document.Name} (version {AppliesToVersion}).");

            // Update report definition
            var reportDocumentDefinition = upgradeDocument.Document.GetDefinition<Reporting.DocumentModel.ReportDocumentDefinition>();
            // Existing instance info is never overwritten, so a second run leaves the first value
            // in place. A document with no report definition is left unchanged.
            if (reportDocumentDefinition != null && reportDocumentDefinition.InstanceInfo == null)
            {
                reportDocumentDefinition.SetInstanceInfo(dataSession.DataInstance);
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
