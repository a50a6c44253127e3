#nullable enable

using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The result of a user's interaction with the expand to level dialog.
    /// </summary>
    public class ExpandToLevelDialogResult : IExpandDialogResult<ExpandToLevelDialogOptions>
    {
        /// <summary>
        /// The user cancelled the dialog.
        /// </summary>
        public bool Cancel
        {
            // Get-only, so it is fixed at construction, and only the constructors taking a cancel
            // flag set it.
            get;
        }

        /// <summary>
        /// The selected element(s) to expand. Currently we are only expanding one selected element, so this will return a single element only.
        /// </summary>
        public IEnumerable<ReportElementIdentity> SelectedElements { get; }

        /// <summary>
        /// The expand to level dialog options that were displayed when the user was asked to select a level for expansion.
        /// This value will also describe the options the user selected, including the expand level selection.
        /// </summary>
        public ExpandToLevelDialogOptions SelectedOptions { get; }

        /// <summary>
        /// Whether the user was blocked from expanding an element based on whether there were definitions locked by an override cell.
        /// </summary>
        public bool BlockedExpandWithOverrides { get; }

        /// <summary>
        /// Constructor that defaults the BlockedExpandWithOverrides property to false.
        /// </summary>
        public ExpandToLevelDialogResult(
            ReportElementIdentity element,
            ExpandToLevelDialogOptions expandToLevelOptions)
            : this(element, expandToLevelOptions, false)
        {
        }

        /// <summary>
        /// Used when the user picked a level, so Cancel stays false here. A null element or options
        /// throws ArgumentNullException.
        /// </summary>
        public ExpandToLevelDialogResult(
            ReportElementIdentity element,
            ExpandToLevelDialogOptions expandToLevelOptions,
            bool blockedExpandWithOverrides)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Always holds exactly one element, since only a single selected element is accepted.
            this.SelectedElements = new[] { element };
            this.SelectedOptions = expandToLevelOptions ?? throw new ArgumentNullException(nameof(expandToLevelOptions));
            this.BlockedExpandWithOverrides = blockedExpandWithOverrides;
        }

        /// <summary>
        /// Constructor that defaults the BlockedExpandWithOverrides property to false.
        /// </summary>
        public ExpandToLevelDialogResult(bool cancel)
            : this(cancel, false)
        {
        }

        /// <summary>
        /// Takes no selection, so SelectedElements and SelectedOptions are never set here and stay
        /// null. Callers must check Cancel or BlockedExpandWithOverrides before reading them.
        /// </summary>
        public ExpandToLevelDialogResult(
            bool cancel,
            bool blockedExpandWithOverrides)
        {
            this.Cancel = cancel;
            this.BlockedExpandWithOverrides = blockedExpandWithOverrides;
        }
    }

}
