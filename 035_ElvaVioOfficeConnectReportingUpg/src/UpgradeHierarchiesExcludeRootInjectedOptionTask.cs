/*
 * Version 24, revision 0 upgrade that adds the ExcludeRootInjected flag to the hierarchy options
 * of each hierarchy parent part. Only sheets that have hierarchies are processed. For each part
 * location that has stored options, the exclude flags are derived from those options and ORed with
 * the new flag. The options are then rebuilt with the same type, depth and expand-after values,
 * and the result set is empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using ElvaVio.Common;
    using Controller;
    using Reporting.DocumentModel;
    using ReportDefinitionManager;

    /// <summary>
    /// Upgrade task to add exclude root and descendant injected option.
    /// </summary>
    [Export(typeof(IDocumentUpgradeTask))]
    internal class UpgradeHierarchiesExcludeRootInjectedOptionTask : IDocumentUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 24;

        /// <inheritdoc />
        public int? AppliesToRevision => 0;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IUpgradeDocument upgradeDocument, DataSession dataSession)
        {
            if (upgradeDocument == null)
            {
                throw new ArgumentNullException(nameof(upgradeDocument));
            }

            Logger.WriteInformation($"Updating hierarchies to exclude root injected elements on descendants for {upgradeDocument.Document.Name} (version {AppliesToVersion}).");

            UpgradeHierarchyOptions(upgradeDocument);

            return Enumerable.Empty<UpgradeResult>();
        }

        private static void UpgradeHierarchyOptions(IUpgradeDocument upgradeDocument)
        {
            foreach (var sheet in upgradeDocument.Document.Sheets)
            {
                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // A missing definition (null) and a false HasHierarchies both skip the sheet.
                if (reportSheetDefinition?.HasHierarchies != true)
                {
                    continue;
                }

                // The locations are copied into an array first, because UpdateHierarchyOptions
                // changes the definition while the loop runs.
                foreach (var location in reportSheetDefinition.HierarchyParentParts.Select(p => p.Location).ToArray())
                {
                    var options = reportSheetDefinition.GetHierarchyOptions(location);
                    // A location with no stored options is left alone and is not given default
                    // options.
                    if (options != null)
                    {
                        // The OR keeps every flag the factory derives from the current options and
                        // adds ExcludeRootInjected alongside them.
                        var excludeProperty = HierarchyExcludeOptionsFactory.Create(options) | HierarchyExcludeOptions.ExcludeRootInjected;
                        reportSheetDefinition.UpdateHierarchyOptions(location, new HierarchyOptions(options.Type, options.Depth, options.ExpandAfter, excludeProperty));
                    }
                }
            }
        }
    }
}
