using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using ReportSection = ElvaVio.OfficeConnect.Reporting.Common.ReportSection;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// An item of the report content (review) tree: a section, an element or a label,
    /// suppression or other content of the selection, with what the user may do with it.
    /// </summary>
    public class ReportContentTreeItem : TreeItem
    {
        public ReportContentTreeItem(string name)
            : base(name)
        {
        }

        public ReportContentTreeItem(string name, ReportSection section, TreeItem parent)
            : base(name, parent)
        {
            this.Section = section;
        }

        public ReportContentTreeItem(string name, object value, TreeItem parent)
            : base(name, value, parent)
        {
        }

        public ReportContentTreeItem(ReportContentItem item, TreeItem parent)
            : base(item.Name, item.Value, parent)
        {
            this.ContentType = item.ContentType;
            this.Section = item.Section;
        }

        public ReportSection Section { get; set; }

        public ContentType ContentType { get; set; }

        public bool CanDelete { get; set; }

        public bool CanFind { get; set; }

        public bool CanView { get; set; }

        public bool CanSwitchTime { get; set; }

        public bool IsAbsoluteTime { get; set; }

        public bool IsRelativeTime { get; set; }

        /// <summary>
        /// Gives back the content item this tree item shows, for the content provider.
        /// </summary>
        public ReportContentItem ToReportContentItem()
        {
            return new ReportContentItem(this.Name, this.Value, this.ContentType, this.Section)
            {
                CanDelete = this.CanDelete,
                CanFind = this.CanFind,
                CanView = this.CanView,
                CanSwitchTime = this.CanSwitchTime,
                IsAbsoluteTime = this.IsAbsoluteTime,
                IsRelativeTime = this.IsRelativeTime
            };
        }
    }
}
