using System;
using System.ComponentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels
{
    /// <summary>
    /// View model of the task pane of a document: its tabs and the view models of the results and
    /// workbook links tabs.
    /// </summary>
    public class TabbedPaneViewModel : INotifyPropertyChanged
    {
        private readonly DocumentContainerIdentity documentContainerIdentity;

        private int selectedTabIndex;

        public TabbedPaneViewModel(DocumentContainerIdentity documentContainerIdentity)
        {
            this.documentContainerIdentity = documentContainerIdentity ?? throw new ArgumentNullException(nameof(documentContainerIdentity));
            this.ExcelLinksViewModel = new ExcelLinksViewModel(documentContainerIdentity);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ExcelLinksViewModel ExcelLinksViewModel { get; }

        public FolioReviewViewModel FolioReviewViewModel { get; } = new FolioReviewViewModel();

        /// <summary>
        /// The index of the tab shown, in the order of <see cref="TabPageNames"/>.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                if (this.selectedTabIndex != value)
                {
                    this.selectedTabIndex = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SelectedTabIndex)));
                }
            }
        }

        /// <summary>
        /// Fills the tabs for the document: the results tab shows the last review filter again.
        /// </summary>
        public void LoadControls(WordControlsInteractionManager applicationControls)
        {
            if (applicationControls == null)
            {
                throw new ArgumentNullException(nameof(applicationControls));
            }

            applicationControls.RefreshReviewFilter(this.documentContainerIdentity);
        }

        public void SelectTabPage(TabPageNames tabPage)
        {
            this.SelectedTabIndex = (int)tabPage;
        }
    }
}
