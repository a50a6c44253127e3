/*
 * Reports how an expand dialog ended: either cancelled, or with selected elements and options,
 * plus whether an expand with overrides was blocked. The element-based constructors require both
 * selections and leave Cancel false. The cancel-based constructors leave SelectedElements and
 * SelectedOptions null.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ExpandDialogResult : IExpandDialogResult<ExpandDialogOptions>
    {
        #region Public Properties

        public bool Cancel { get; }

        public IEnumerable<ReportElementIdentity> SelectedElements { get; }

        public ExpandDialogOptions SelectedOptions { get; }

        /// <summary>
        /// Stays false unless the three-argument or the two-flag constructor sets it.
        /// </summary>
        public bool BlockedExpandWithOverrides { get; }

        #endregion

        #region Constructors

        public ExpandDialogResult(IEnumerable<ReportElementIdentity> selectedElements, ExpandDialogOptions selectedOptions)
        {
            SelectedElements = selectedElements ?? throw new ArgumentNullException(nameof(selectedElements));
            SelectedOptions = selectedOptions ?? throw new ArgumentNullException(nameof(selectedOptions));
        }

        public ExpandDialogResult(IEnumerable<ReportElementIdentity> selectedElements, ExpandDialogOptions selectedOptions, bool blockedExpandWithOverrides) :
            this(selectedElements, selectedOptions)
        {
            BlockedExpandWithOverrides = blockedExpandWithOverrides;
        }

        /// <summary>
        /// Even when false is passed, there is still no selection, so consumers need to check for
        /// null elements as well as Cancel.
        /// </summary>
        public ExpandDialogResult(bool cancel)
        {
            Cancel = cancel;
        }

        public ExpandDialogResult(bool cancel, bool blockedExpandWithOverrides) :
            this(cancel)
        {
            BlockedExpandWithOverrides = blockedExpandWithOverrides;
        }

        #endregion
    }
}
