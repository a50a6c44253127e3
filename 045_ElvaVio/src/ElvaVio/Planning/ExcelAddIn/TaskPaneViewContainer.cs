using ElvaVio.Planning.ExcelAddIn.TaskPane;
using Microsoft.Office.Tools;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// The parts of one window's planning task pane, kept together by the task pane manager.
    /// </summary>
    internal class TaskPaneViewContainer
    {
        public CustomTaskPane CustomTaskPane { get; set; }

        public TaskPaneView TaskPaneView { get; set; }

        public TaskPaneViewModel TaskPaneViewModel { get; set; }

        public APTreeView TreeView { get; set; }

        public APTreeViewModel TreeViewModel { get; set; }
    }
}
