/*
 * Builds the review tab's state around one location definition facade: the constructor passes that
 * facade to six commands, and Reload asks it for the report content tree of the selection. Reload
 * swaps in the new tree, which raises PropertyChanged so bindings follow, and only then cleans up
 * the old tree.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The review tab of the task pane: the report content (definition) of the selected cells,
    /// with the commands that act on the chosen content items.
    /// </summary>
    public class SelectionDefinitionViewModel : INotifyPropertyChanged
    {
        private readonly ILocationDefinitionFacade locationDefinitionFacade;
        /// <summary>
        /// Starts as an empty collection, so bindings see a list and not null before the first
        /// Reload.
        /// </summary>
        private ObservableCollection<TreeItem> reportContentTree = new ObservableCollection<TreeItem>();

        public SelectionDefinitionViewModel(ILocationDefinitionFacade locationDefinitionFacade)
        {
            this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
            // Find and Replace share one command type and differ only in the flag: false here,
            // true for Replace.
            this.FindCommand = new FindReplaceReportContentCommand(locationDefinitionFacade, false);
            this.ReplaceCommand = new FindReplaceReportContentCommand(locationDefinitionFacade, true);
            this.DeleteCommand = new DeleteReportContentCommand(locationDefinitionFacade);
            this.ViewCommand = new ViewReportContentCommand(locationDefinitionFacade);
            // Absolute and relative switching also share one type, with the flag false for
            // absolute and true for relative.
            this.SwitchToAbsoluteCommand = new SwitchCalendarCommand(locationDefinitionFacade, false);
            this.SwitchToRelativeCommand = new SwitchCalendarCommand(locationDefinitionFacade, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand FindCommand { get; }

        public ICommand ReplaceCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand ViewCommand { get; }

        public ICommand SwitchToAbsoluteCommand { get; }

        public ICommand SwitchToRelativeCommand { get; }

        /// <summary>Gets the report content of the current selection.</summary>
        public ObservableCollection<TreeItem> ReportContentTree
        {
            get => this.reportContentTree;
            // Only Reload replaces the tree; CallerMemberName makes the event name
            // ReportContentTree.
            private set
            {
                this.reportContentTree = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the report content of the current selection again.
        /// </summary>
        public void Reload()
        {
            ObservableCollection<TreeItem> previous = this.ReportContentTree;
            // A null result from the facade becomes an empty collection, so the tree is never
            // null.
            this.ReportContentTree = this.locationDefinitionFacade.GetReportDefinitionTree() ?? new ObservableCollection<TreeItem>();
            // Cleanup runs after the new tree is set, so bindings have moved off the old one
            // before it is torn down.
            previous?.CleanUp();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
