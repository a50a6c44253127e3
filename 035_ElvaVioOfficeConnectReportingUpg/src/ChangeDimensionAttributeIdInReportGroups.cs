/*
 * Upgrades a report document at version 22, revision 0, by giving some group entities the id of
 * the matching element type node from the data session. Only group entities whose identity is a
 * planning element type of one of four entity types are considered. Each old entity is paired with
 * a rebuilt copy, and all pairs are applied in one UpdateGroupEntities call once the scan is done.
 * The result set is always empty.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Common;
    using Controller;
    using DocumentModel;
    using Locations;
    using Locations.Spreadsheet;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Reporting.DataAdapter.AP;
    using ReportDefinitionManager;

    /// <summary>
    /// Upgrade task to change dimension attribute group entity ids.
    /// </summary>
    [Export(typeof(IDocumentUpgradeTask))]
    internal class ChangeDimensionAttributeIdInReportGroups : IDocumentUpgradeTask
    {
        /// <inheritdoc />
        public int AppliesToVersion => 22;

        /// <inheritdoc />
        public int? AppliesToRevision => 0;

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

            // If the session returns no elements, nothing can be matched, so the document is left
            // unchanged.
            var elements = dataSession.GetElements();
            if (elements == null)
            {
                return Enumerable.Empty<UpgradeResult>();
            }

            var reportDocumentDefinition = upgradeDocument.Document.GetDefinition<Reporting.DocumentModel.ReportDocumentDefinition>();

            var groupEntitiesByNewId = new List<(GroupEntity old, GroupEntity upgraded)>();

            // Other identity kinds, and other entity types, keep their current ids.
            foreach (var g in reportDocumentDefinition.GroupEntities.Where(
                g => g.Identity is PlanningElementTypeIdentity ti && (ti.EntityType == EntityType.BusinessUnitElement || ti.EntityType == EntityType.FinancialStatementElement || ti.EntityType == EntityType.VersionElement || ti.EntityType == EntityType.PlanningElement)))
            {
                var elementNode = elements.GetElementTypeNode(g.Identity);
                // A group entity with no matching element type node is skipped and keeps its old
                // id.
                if (elementNode != null)
                {
                    // The adapter id and instance identity are carried over, so only the id
                    // changes.
                    groupEntitiesByNewId.Add((g, new GroupEntity(g.AdapterId, g.InstanceIdentity, elementNode.Value.Id)));
                }
            }

            // The pairs are applied after the loop has finished enumerating GroupEntities, and the
            // call is skipped when nothing matched.
            if (groupEntitiesByNewId.Count > 0)
            {
                upgradeDocument.Document.UpdateGroupEntities(groupEntitiesByNewId);
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
