/*
 * Version 22 upgrade that applies to any revision, since AppliesToRevision is null. It resets the
 * options of every hierarchy parent part on each sheet that has hierarchies. Update checks both
 * arguments, logs, and then hands off to UpgradeHierarchyData. Every part gets tree type and depth
 * 1, and expand-after is turned on only for parts located on the row axis. The result set is
 * empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using ElvaVio.Common;
    using Controller;
    using Locations.Spreadsheet;
    using ReportDefinitionManager;
    using static System.FormattableString;

    /// <summary>
    /// Upgrade task to fix all hierarchies' direction and depth.
    /// </summary>
    [Export(typeof(IDocumentUpgradeTask))]
    internal class UpgradeHierarchiesDirectionAndDepthTask : IDocumentUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 22;

        /// <inheritdoc />
        public int? AppliesToRevision => default(int?);

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(DocumentModel.IUpgradeDocument upgradeDocument, DataSession dataSession)
        {
            if (upgradeDocument == null)
            {
                throw new ArgumentNullException(nameof(upgradeDocument));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // Invariant formats with the invariant culture, so the version number appears in the
            // log the same way under any culture.
            Logger.WriteInformation(Invariant($"Updating old hierarchies to include default direction and depth for {upgradeDocument.Document.Name} (version {AppliesToVersion})."));
            UpgradeHierarchyData(upgradeDocument);

            return Enumerable.Empty<UpgradeResult>();
        }

        /// <summary>
        /// Each sheet is updated in place on its report sheet definition, and no results are
        /// collected.
        /// </summary>
        private static void UpgradeHierarchyData(DocumentModel.IUpgradeDocument upgradeDocument)
        {
            foreach (var sheet in upgradeDocument.Document.Sheets)
            {
                var reportSheetDefinition = sheet.GetDefinition<Reporting.DocumentModel.ReportSheetDefinition>();
                // Comparing with true treats a missing definition (null) and a definition without
                // hierarchies (false) the same way, and skips the sheet.
                if (reportSheetDefinition?.HasHierarchies != true)
                {
                    continue;
                }

                // The parts are snapshotted into an array before the loop, so the
                // UpdateHierarchyOptions calls below work on a fixed list.
                var hierarchyParentParts = reportSheetDefinition.HierarchyParentParts.ToArray();

                if (hierarchyParentParts.IsNullOrEmpty())
                {
                    continue;
                }

                for (int i = hierarchyParentParts.Length - 1; i >= 0; i--)
                {
                    var part = hierarchyParentParts[i];

                    // Only a location whose target identity is the row identity counts as row
                    // axis. Every other target identity falls to the false branch.
                    var isValidForAxisRule = part.Location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity;

                    if (isValidForAxisRule)
                    {
                        // Both branches use Tree and depth 1, and only expandAfter differs: for
                        // example, a row part gets true, and any other part gets false.
                        reportSheetDefinition.UpdateHierarchyOptions(part.Location, new Reporting.DocumentModel.HierarchyOptions(Reporting.DocumentModel.HierarchyType.Tree, 1, expandAfter: true));
                    }
                    else
                    {
                        reportSheetDefinition.UpdateHierarchyOptions(part.Location, new Reporting.DocumentModel.HierarchyOptions(Reporting.DocumentModel.HierarchyType.Tree, 1, expandAfter: false));
                    }
                }
            }
        }
    }
}
