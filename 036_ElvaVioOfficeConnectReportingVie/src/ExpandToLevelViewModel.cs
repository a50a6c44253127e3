/*
 * Holds the expand to level dialog's element and level choice and its expand options, and runs its
 * OK command. Ok first checks that an element and a level are chosen. If expanding would leave out
 * descendants without data at a location with overrides, it then asks the user through
 * ExpandHelper. Finally it raises Close.
 */
using System;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The expand to level dialog: the element and level to expand to and the expand options.
    /// </summary>
    public class ExpandToLevelViewModel
    {
        private readonly IDialogClient dialogClient;
        /// <summary>
        /// May be null; then no consent is asked before closing.
        /// </summary>
        private readonly LocationOverrideInfo locationOverrideInfo;

        public ExpandToLevelViewModel(IDialogClient dialogClient, ExpandLevelViewModel expandLevelViewModel, ExpandOptionsViewModel expandOptionsViewModel, LocationOverrideInfo locationOverrideInfo)
        {
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.ExpandLevelViewModel = expandLevelViewModel ?? throw new ArgumentNullException(nameof(expandLevelViewModel));
            this.ExpandOptionsViewModel = expandOptionsViewModel ?? throw new ArgumentNullException(nameof(expandOptionsViewModel));
            this.locationOverrideInfo = locationOverrideInfo;
            // The command parameter is ignored.
            this.OkCommand = new RelayCommand(_ => this.Ok());
        }

        public event EventHandler<WindowClosingEventArgs> Close;

        public ExpandLevelViewModel ExpandLevelViewModel { get; }

        public ExpandOptionsViewModel ExpandOptionsViewModel { get; }

        public ICommand OkCommand { get; }

        /// <summary>
        /// The dialog closes only with an element and a level chosen. Leaving out descendants
        /// without data where the location has overrides needs the user's consent.
        /// </summary>
        private void Ok()
        {
            // SelectedLevel can be null even with an element chosen: an element without children
            // has no levels, and with empty levels enabled none is preselected.
            if (this.ExpandLevelViewModel.SelectedElement == null || this.ExpandLevelViewModel.SelectedLevel == null)
            {
                this.dialogClient.ShowMessage(Resources.NoLevelSelectedMessage);
                return;
            }

            if (this.ExpandOptionsViewModel.ExcludeNoDataDescendants && this.locationOverrideInfo != null)
            {
                // The dialog closes even after a refusal, which is only recorded here for whoever
                // handles Close.
                this.ExpandOptionsViewModel.BlockedExpandWithOverrides = !ExpandHelper.VerifyExcludeNoDataExpand(this.dialogClient, this.locationOverrideInfo);
            }

            this.Close?.Invoke(this, WindowClosingEventArgs.True);
        }
    }
}
