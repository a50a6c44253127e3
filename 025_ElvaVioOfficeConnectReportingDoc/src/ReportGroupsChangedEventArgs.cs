/*
 * Event data for a report group change. It reports the change to the base as a document definition
 * change and adds the kind of group change, either for the whole document or for a given set of
 * sheets.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System.Collections.Generic;

    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;

    public class ReportGroupsChangedEventArgs :
        DocumentChangedEventArgs
    {
        public ReportGroupChangeType ReportGroupChangeType
        {
            get;
        }

        public ReportGroupsChangedEventArgs(Document document,
            ReportGroupChangeType reportGroupChangeType)
            : base(document, DocumentChangeType.Definition)
        {
            ReportGroupChangeType = reportGroupChangeType;
        }

        public ReportGroupsChangedEventArgs(Document document,
            IEnumerable<Sheet> sheets,
            ReportGroupChangeType reportGroupChangeType)
            : base(document, sheets, DocumentChangeType.Definition)
        {
            ReportGroupChangeType = reportGroupChangeType;
        }
    }
}
