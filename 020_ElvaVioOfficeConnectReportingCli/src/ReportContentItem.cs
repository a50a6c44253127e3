using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// One entry of the report contents view: a named value of the selected location, with the
    /// actions the view offers for it.
    /// </summary>
    public class ReportContentItem
    {
        public ReportContentItem(string name, object value, ContentType contentType, ReportSection section)
        {
            Name = name;
            Value = value;
            ContentType = contentType;
            Section = section;
        }

        public string Name { get; }

        /// <summary>
        /// The content itself; for elements, their identity.
        /// </summary>
        public object Value { get; }

        public ContentType ContentType { get; }

        public ReportSection Section { get; }

        public bool CanDelete { get; set; }

        public bool CanFind { get; set; }

        public bool CanView { get; set; }

        public bool CanSwitchTime { get; set; }

        public bool IsAbsoluteTime { get; set; }

        public bool IsRelativeTime { get; set; }
    }
}
