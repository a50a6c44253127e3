using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Carries the report group item that was edited or removed in the manage groups dialog.
    /// </summary>
    public class ReportGroupEditedEventArgs : EventArgs
    {
        public ReportGroupEditedEventArgs(ManageGroupsViewModelItem viewModelItem)
        {
            this.ViewModelItem = viewModelItem;
        }

        public ManageGroupsViewModelItem ViewModelItem { get; }
    }
}
