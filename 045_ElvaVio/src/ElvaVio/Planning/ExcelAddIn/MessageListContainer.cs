using ElvaVio.OfficeConnect.Windows.Wpf;
using Microsoft.Office.Tools;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// One window's floating message list: its task pane and the view model of the list.
    /// </summary>
    internal class MessageListContainer
    {
        public CustomTaskPane CustomTaskPane { get; set; }

        public MessageListViewModel ViewModel { get; set; }
    }
}
