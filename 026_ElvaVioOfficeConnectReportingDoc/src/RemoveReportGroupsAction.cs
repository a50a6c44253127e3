using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Removes the groups described by the given infos and raises a single document change event
    /// for all affected sheets.
    /// </summary>
    public class RemoveReportGroupsAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly IEnumerable<ReportGroupInfo> reportGroupInfos;

        public RemoveReportGroupsAction(DocumentManager documentManager, Document document, IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.reportGroupInfos = reportGroupInfos ?? throw new ArgumentNullException(nameof(reportGroupInfos));
        }

        protected override ActionResult ExecuteInternal()
        {
            // A set so a sheet losing several groups is reported only once.
            HashSet<Sheet> sheetsChanged = new HashSet<Sheet>();
            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // Remove any groups we `think` we need to remove, verify if we need to do it in the loop.
            if (!reportGroupInfos.IsNullOrEmpty())
            {
                foreach (ReportGroupInfo groupInfo in reportGroupInfos)
                {
                    // Infos without a group are skipped, so entries for ungrouped targets are
                    // harmless.
                    if (!groupInfo.HasReportGroup)
                    {
                        continue;
                    }

                    // The group's parts stay on the sheet; the document-level event below is
                    // raised once all removals are done.
                    groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                    sheetsChanged.Add(groupInfo.Sheet);
                }

                // Raise event after all searches/removals are completed, if required.
                if (sheetsChanged.Count > 0)
                {
                    documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, sheetsChanged, DocumentChangeType.GroupCutPaste));
                }
            }

            // Always reports success, including for an empty or null list; removal failures
            // surface only as exceptions.
            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }
    }
}
