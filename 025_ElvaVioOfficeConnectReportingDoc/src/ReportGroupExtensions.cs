/*
 * Keeps a sheet's report groups and the document-level group index in step. AddGroup builds a
 * GroupEntity from the data instance's adapter id, the instance id and the primary identity. It
 * adds the group to the sheet definition, then records a (sheet id, group id) correlation under
 * that entity in the document definition, and RemoveGroup undoes both steps.
 * UpdateInstanceIdentityForAllGroupsAsync pairs every indexed group entity with a copy that points
 * to a new instance identity. UpdateGroupEntitiesAsync applies such old/new pairs to each
 * correlated sheet group and then re-keys the document index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Sheet = ElvaVio.OfficeConnect.DocumentModel.Sheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public static class ReportGroupExtensions
    {
        public static ReportGroup AddGroup(
            this ReportSheetDefinition sheetDefinition,
            ReportDocumentDefinition documentDefinition,
            Sheet sheet,
            DataInstance instance,
            EntityIdentity primaryIdentity,
            IEnumerable<ReportElementIdentity> elements)
        {
            // Forwards with no disabled elements.
            return AddGroup(sheetDefinition, documentDefinition, sheet, instance, primaryIdentity, elements, Enumerable.Empty<ReportElementIdentity>());
        }

        public static ReportGroup AddGroup(
            this ReportSheetDefinition sheetDefinition,
            ReportDocumentDefinition documentDefinition,
            Sheet sheet,
            DataInstance instance,
            EntityIdentity primaryIdentity,
            IEnumerable<ReportElementIdentity> enabledElements,
            IEnumerable<ReportElementIdentity> disabledElements)
        {
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (documentDefinition == null)
            {
                throw new ArgumentNullException(nameof(documentDefinition));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (primaryIdentity == null)
            {
                throw new ArgumentNullException(nameof(primaryIdentity));
            }

            // Only the enabled set is checked here; disabledElements is passed on as given.
            if (enabledElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(enabledElements));
            }

            var groupEntity = new GroupEntity(instance.DataAdapterId, instance.Id, primaryIdentity);
            // The correlation below uses result.Id, so it can only be recorded after the sheet has
            // returned the new group.
            var result = sheetDefinition.AddGroup(groupEntity, enabledElements, disabledElements);

            // Without this entry, UpdateGroupEntitiesAsync could not reach this group through
            // GetGroupInfo.
            documentDefinition.AddGroupInfo(groupEntity, new ReportGroupSheetCorrelation(sheet.Id, result.Id));
            return result;
        }

        public static void RemoveGroup(
            this ReportSheetDefinition sheetDefinition,
            ReportDocumentDefinition documentDefinition,
            Sheet sheet,
            ReportGroup group)
        {
            RemoveGroup(sheetDefinition, documentDefinition, sheet, group, false);
        }

        public static void RemoveGroup(
            this ReportSheetDefinition sheetDefinition,
            ReportDocumentDefinition documentDefinition,
            Sheet sheet,
            ReportGroup group,
            bool removeParts)
        {
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (documentDefinition == null)
            {
                throw new ArgumentNullException(nameof(documentDefinition));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            // The group leaves the sheet first, but its PrimaryEntities are still read afterwards
            // from the group object that was passed in.
            sheetDefinition.RemoveGroup(group.Id, removeParts);

            // A group may hold several primary entities, so one correlation with the same sheet
            // and group ids is removed under each of them.
            foreach (var groupEntity in group.PrimaryEntities)
            {
                documentDefinition.RemoveGroupInfo(groupEntity, new ReportGroupSheetCorrelation(sheet.Id, group.Id));
            }
        }

        public static async Task UpdateInstanceIdentityForAllGroupsAsync(
            this Document document,
            Identity newInstanceIdentity)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (newInstanceIdentity == null)
            {
                throw new ArgumentNullException(nameof(newInstanceIdentity));
            }

            // Each entity keeps its adapter id and entity identity and only swaps the instance
            // identity. For example, (A, I1, E1) with new instance I2 pairs with (A, I2, E1).
            var definition = document.GetDefinition<ReportDocumentDefinition>();
            var updatedGroupEntities = new List<(GroupEntity OldGroupEntity, GroupEntity NewGroupEntity)>();
            foreach (var groupEntity in definition.GroupEntities)
            {
                var newGroupEntity = new GroupEntity(groupEntity.AdapterId, newInstanceIdentity, groupEntity.Identity);
                updatedGroupEntities.Add((groupEntity, newGroupEntity));
            }

            // The pairs are applied only after the loop over GroupEntities has finished. An empty
            // index is skipped because UpdateGroupEntitiesAsync rejects an empty pair list with
            // ArgumentException.
            if (updatedGroupEntities.Any())
            {
                await document.UpdateGroupEntitiesAsync(updatedGroupEntities).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs <see cref="UpdateGroupEntitiesAsync"/> and waits for it.
        /// </summary>
        internal static void UpdateGroupEntities(
            this Document document,
            IEnumerable<(GroupEntity OldGroupEntity, GroupEntity NewGroupEntity)> groupEntityPairs)
        {
            // Blocks the calling thread; GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException.
            document.UpdateGroupEntitiesAsync(groupEntityPairs).GetAwaiter().GetResult();
        }

        internal static async Task UpdateGroupEntitiesAsync(
            this Document document,
            IEnumerable<(GroupEntity OldGroupEntity, GroupEntity NewGroupEntity)> groupEntityPairs)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (groupEntityPairs.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(groupEntityPairs));
            }

            var definition = document.GetDefinition<ReportDocumentDefinition>();
            foreach (var groupEntityPair in groupEntityPairs)
            {
                var oldGroupEntity = groupEntityPair.OldGroupEntity;
                var newGroupEntity = groupEntityPair.NewGroupEntity;
                // Each correlation names one sheet and one group holding the old entity. Sheets
                // that cannot be loaded or lack a report definition are skipped, as are groups no
                // longer found.
                foreach (var groupSheetCorrelation in definition.GetGroupInfo(oldGroupEntity))
                {
                    var sheet = await document.GetSheetAsync(groupSheetCorrelation.SheetId).ConfigureAwait(false);
                    var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

                    if (sheetDefinition != null)
                    {
                        var group = sheetDefinition.GetGroup(groupSheetCorrelation.GroupId);
                        group?.UpdateGroupEntity(newGroupEntity);
                    }
                }

                // The index is re-keyed only after this pair's groups are updated, because
                // GetGroupInfo above looks entries up by the old entity.
                definition.UpdateGroupKey((oldGroupEntity, newGroupEntity));
            }
        }
    }
}
