using System;
using ElvaVio.Common;

namespace CrossfireDesigner
{
    /// <summary>
    /// Tells which workbook has been closed: the identity it had while open, the id of its report
    /// document, and whether it was the last open workbook.
    /// </summary>
    public sealed class WorkbookAfterCloseEventArgs : EventArgs
    {
        public WorkbookAfterCloseEventArgs(Identity workbookIdentity, Guid documentId, bool isLastWorkbook)
        {
            this.WorkbookIdentity = workbookIdentity;
            this.DocumentId = documentId;
            this.IsLastWorkbook = isLastWorkbook;
        }

        public Identity WorkbookIdentity { get; }

        public Guid DocumentId { get; }

        public bool IsLastWorkbook { get; }
    }
}
