/*
 * Hosts the review, results and workbook-link tabs and sets their headers from localized resource
 * strings at construction.
 */
using System.Windows.Controls;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for TabbedPaneControl.xaml
    /// </summary>
    public partial class TabbedPaneControl
    {
        public TabbedPaneControl()
        {
            InitializeComponent();
            SetTabHeaderNames();
        }

        /// <summary>
        /// Headers are assigned after InitializeComponent because the tab fields exist only then.
        /// </summary>
        private void SetTabHeaderNames()
        {
            this.ReviewTab.Header = Strings.TabPageNames_LinkDetail;
            this.FolioReviewTab.Header = Strings.TabPageNames_ShowResults;
            this.ExcelLinksTab.Header = Strings.TabPageNames_WorkbookLink;
        }
    }
}
