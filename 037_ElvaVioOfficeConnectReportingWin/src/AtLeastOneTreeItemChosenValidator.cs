namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Clients.Interfaces;
    using Wpf;

    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.ViewModels;

    /// <summary>
    /// A validator to verify if at least one Tree-item has been chosen (either selected or checked).
    /// </summary>
    public class AtLeastOneTreeItemChosenValidator : Validator<IEnumerable<TreeItem>>
    {
        private readonly IDialogClient dialogClient;
        private readonly string message;
        private readonly bool verifyIsSelected;
        private readonly bool showMessage;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="AtLeastOneTreeItemChosenValidator"/> class.
        /// </summary>
        /// <param name="context">
        /// The context property for the AtLeastOneTreeItemChosenValidator Class
        /// </param>
        /// <param name="dialogClient">
        /// The dialogClient instance to be passed to the AtLeastOneTreeItemChosenValidator 
        /// </param>
        /// <param name="message">
        /// The message to be displayed in the error/warning Window to be shown.
        /// </param>
        /// <param name="verifyIsSelected">
        /// Verify additionally that the tree-item is selected.
        /// </param>
        /// <param name="showError">
        /// shows only error dialog if this is set to true.
        /// </param>
        public AtLeastOneTreeItemChosenValidator(
            IEnumerable<TreeItem> context, 
            IDialogClient dialogClient, 
            string message,
            bool verifyIsSelected,
            bool showError) 
            : base(context)
        {
            // The message text is both the dialog text and the Message property, so an empty one
            // is rejected at construction.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException(
                    "Value can't be null or empty.", "message");
            }

            this.dialogClient = dialogClient ?? 
                throw new ArgumentNullException(nameof(dialogClient));

            this.message = message;
            this.verifyIsSelected = verifyIsSelected;
            this.showMessage = showError;
        }

        #region Overrides of Validator<IEnumerable<TreeItem>>

        /// <summary>
        /// Gets a value indicating whether this instance meets its requirements.
        /// </summary>
        public override bool Requirement
        {
            get
            {
                // A null context passes the check. With an empty sequence, Any is false, so the
                // user sees the prompt. The verifyIsSelected flag decides whether IsSelected or
                // IsChecked counts as chosen.
                if (this.Context != null && !this.Context.Any(
                    t => this.verifyIsSelected ? t.IsSelected : t.IsChecked))
                {
                    // In message mode, the dialog is only a notice, so the check always fails once
                    // nothing is chosen.
                    if (this.showMessage)
                    {
                        this.dialogClient.ShowMessage(this.message);
                        return false;
                    }

                    // In confirmation mode, the user can accept the empty choice. OK returns true
                    // and Cancel returns false.
                    if (!this.dialogClient.GetOkCancelInput(this.message))
                    {
                        return false;
                    }
                }

                // Reading Requirement can open a dialog every time it is evaluated, so callers
                // should read it once per validation.
                return true;
            }
        }

        /// <summary>
        /// Gets the message with which to notify the user of a constraint failure.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.message;
            }
        }

        #endregion
    }
}
