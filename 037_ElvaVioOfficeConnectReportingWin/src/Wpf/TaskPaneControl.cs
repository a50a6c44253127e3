using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// Interaction logic for TaskPaneControl.xaml
    /// </summary>
    public partial class TaskPaneControl : UserControl
    {
        /// <summary>
        /// Layout is defined entirely in the XAML; no code-behind logic.
        /// </summary>
        public TaskPaneControl()
        {
            InitializeComponent();
        }
    }
}
