using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Which message types the message list shows, and how it sorts them. Stored with the
    /// application settings, so every property can be read and written.
    /// </summary>
    public class MessagesSettings
    {
        /// <summary>
        /// Used when the settings are read back from storage.
        /// </summary>
        public MessagesSettings()
        {
        }

        public MessagesSettings(bool showErrors, bool showWarnings, bool showInformation)
        {
            this.ShowErrors = showErrors;
            this.ShowWarnings = showWarnings;
            this.ShowInformation = showInformation;
        }

        public bool ShowErrors { get; set; }

        public bool ShowWarnings { get; set; }

        public bool ShowInformation { get; set; }

        /// <summary>
        /// None sorts by type, the same as <see cref="MessageListColumn.Type"/>.
        /// </summary>
        public MessageListColumn SortByColumn { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
