/*
 * Holds the state of a dialog in which the user picks tree items of a report part and sets expand
 * options, and decides when the dialog may close. The constructor copies the given items and
 * selection into its own collections. The OK command runs the validators in order and stops at the
 * first that fails. When descendants without data are excluded and override info was given, it
 * then asks ExpandHelper through the dialog client to verify that expand and records the outcome
 * on the expand options before raising Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The dialog that chooses which elements of a report part are expanded, with the expand options.
    /// </summary>
    public class PartElementSelectionViewModel
    {
        private readonly IEnumerable<IValidator> validators;
        private readonly IDialogClient dialogClient;
        private readonly LocationOverrideInfo locationOverrideInfo;

        public PartElementSelectionViewModel(
            string viewTitle,
            string instructionText,
            IEnumerable<TreeItem> items,
            IEnumerable<TreeItem> selectedItems,
            bool allowMultipleSelection,
            IEnumerable<IValidator> validators,
            ExpandOptionsViewModel expandOptionsViewModel,
            IDialogClient dialogClient,
            LocationOverrideInfo locationOverrideInfo)
        {
            this.ViewTitle = viewTitle;
            this.InstructionText = instructionText;
            // Null items or a null selection become empty collections, so the view and
            // SelectedItemsInIndexOrder get no null from the constructor; the SelectedItems setter
            // can still replace the list later.
            this.Items = new ObservableCollection<TreeItem>(items ?? Enumerable.Empty<TreeItem>());
            this.SelectedItems = (selectedItems ?? Enumerable.Empty<TreeItem>()).ToList();
            this.AllowMultipleSelection = allowMultipleSelection;
            // With no validators, All over the empty sequence is true, so OK always passes
            // validation.
            this.validators = validators ?? Enumerable.Empty<IValidator>();
            this.ExpandOptionsViewModel = expandOptionsViewModel ?? throw new ArgumentNullException(nameof(expandOptionsViewModel));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            // May be null; the exclude-no-data check in Ok is then skipped.
            this.locationOverrideInfo = locationOverrideInfo;
            this.OkCommand = new RelayCommand(_ => this.Ok());
        }

        public event EventHandler<WindowClosingEventArgs> Close;

        public string ViewTitle { get; }

        public string InstructionText { get; }

        public ObservableCollection<TreeItem> Items { get; }

        /// <summary>Gets or sets the items chosen.</summary>
        public IList<TreeItem> SelectedItems { get; set; }

        public bool AllowMultipleSelection { get; }

        public ExpandOptionsViewModel ExpandOptionsViewModel { get; }

        /// <summary>Gets the items chosen, in the order they have in the tree.</summary>
        public IEnumerable<TreeItem> SelectedItemsInIndexOrder => this.SelectedItems.OrderBy(i => i.Index);

        public ICommand OkCommand { get; }

        private void Ok()
        {
            // The validators tell the user themselves what is wrong.
            if (!this.validators.All(v => v.Validate()))
            {
                // Leaving without raising Close keeps the dialog open so the user can correct the
                // input.
                return;
            }

            if (this.ExpandOptionsViewModel.ExcludeNoDataDescendants && this.locationOverrideInfo != null)
            {
                // The verification result is inverted: BlockedExpandWithOverrides is true when the
                // verification returns false.
                this.ExpandOptionsViewModel.BlockedExpandWithOverrides = !ExpandHelper.VerifyExcludeNoDataExpand(this.dialogClient, this.locationOverrideInfo);
            }

            // Close is raised with the same arguments even when the expand was blocked, so the
            // caller must read BlockedExpandWithOverrides on the expand options.
            this.Close?.Invoke(this, WindowClosingEventArgs.True);
        }
    }
}
