/*
 * Backs a window for editing a label expression. It holds the expression text and its caret
 * selection, and re-checks the text on every change against the display text of every known label,
 * reporting unknown tokens through INotifyDataErrorInfo. Label types and a default expression come
 * from the given IReportLabelInfoProvider, or from a new ReportLabelInfoProvider when none is
 * passed. The token commands are created with this view model. The close command applies the
 * expression to the selected locations and raises UserRequestedWindowClose only if that apply
 * succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels {
    public class LabelDefinitionsViewModel : INotifyPropertyChanged, INotifyDataErrorInfo {
        private const char Space = ' ';

        private readonly string initialExpressionString;

        private ICommand addTokenCommand;
        private ICommand closeCommand;
        private ICommand dropLabelTypeValueCommand;

        private string expressionTextSelectedText;

        private int labelExpressionSelectionLength;

        private int labelExpressionSelectionStart;

        private string labelExpressionText;

        private ICommand removeTokenCommand;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler UserRequestedWindowClose;

        public ICommand AddTokenCommand {
            get {
                // Created on first read. The false flag is the only difference from
                // DropLabelTypeValueCommand, which passes true.
                return addTokenCommand ?? (addTokenCommand = new AddLabelTokenCommand(this, false));
            }
            set { addTokenCommand = value; }
        }

        public ICommand CloseCommand {
            get {
                // Its can-execute delegate always returns true, so the command is never disabled.
                return closeCommand ??
                      (closeCommand = new RelayCommand(_ => CloseCommandAction(), _ => true));
            }
            set { closeCommand = value; }
        }

        public ICommand DropLabelTypeValueCommand {
            get { return dropLabelTypeValueCommand ?? (dropLabelTypeValueCommand = new AddLabelTokenCommand(this, true)); }
            set { dropLabelTypeValueCommand = value; }
        }

        public bool IsDirty {
            get {
                // Compares ordinally with the text captured in the constructor. When that captured
                // text is null, the ?? yields false and the property reports dirty even if the
                // text is still null.
                return !(initialExpressionString?.Equals(this.LabelExpressionText, StringComparison.Ordinal) ?? false);
            }
        }

        public string LabelExpressionSelectedText {
            get { return expressionTextSelectedText; }
            set {
                if (expressionTextSelectedText != value) {
                    expressionTextSelectedText = value;
                }
                // Raised even when the value did not change, unlike the selection setters below.
                this.OnPropertyChanged(nameof(LabelExpressionSelectedText));
            }
        }

        public int LabelExpressionSelectionLength {
            get { return labelExpressionSelectionLength; }
            set {
                if (labelExpressionSelectionLength != value) {
                    labelExpressionSelectionLength = value;
                    this.OnPropertyChanged(nameof(LabelExpressionSelectionLength));
                    // Makes WPF re-query CanExecute on all commands, so commands that depend on
                    // the selection refresh.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public int LabelExpressionSelectionStart {
            get { return labelExpressionSelectionStart; }
            set {
                if (labelExpressionSelectionStart != value) {
                    labelExpressionSelectionStart = value;
                    this.OnPropertyChanged(nameof(LabelExpressionSelectionStart));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public string LabelExpressionText {
            get { return labelExpressionText; }
            set {
                if (!string.Equals(labelExpressionText, value, StringComparison.Ordinal)) {
                    // The old caret position is read before the text is replaced, then clamped to
                    // the new length. For example, start 12 with new text "A B" (length 3) becomes
                    // 3.
                    var startIndex = this.LabelExpressionSelectionStart;
                    labelExpressionText = value;
                    this.OnPropertyChanged(nameof(LabelExpressionText));
                    // The return value is ignored; the call matters for refreshing
                    // InvalidLabelTokens and raising ErrorsChanged.
                    this.IsLabelExpressionValid();
                    var maxIndex = this.labelExpressionText == null ? 0 : this.labelExpressionText.Length;

                    this.LabelExpressionSelectionStart = Math.Min(maxIndex, startIndex);
                }
            }
        }

        public IEnumerable<LabelTypeInfo> LabelTypes { get; }

        public ICommand RemoveTokenCommand {
            get {
                return removeTokenCommand ?? (removeTokenCommand = new RemoveLabelTokenCommand(this));
            }
            set { removeTokenCommand = value; }
        }

        public ObservableCollection<LabelDefinitionInfo> SelectedLabelTypeValues {
            get { return this.selectedLabelTypeValues; }
            set {
                // No equality check: every assignment raises PropertyChanged and a command
                // re-query.
                this.selectedLabelTypeValues = value;
                this.OnPropertyChanged(nameof(SelectedLabelTypeValues));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private readonly ISpreadsheetApplicationClient applicationClient;

        private readonly DocumentManager documentManager;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly ILocationProvider locationProvider;
        private bool isValid = true;
        /// <summary>
        /// Holds the tokens rejected by the latest validation. GetErrors hands out this same list
        /// instance.
        /// </summary>
        private List<string> InvalidLabelTokens { get; } = new List<string>();
        /// <summary>
        /// Display text to definition map. It is built on first use and is not thread-safe
        /// (isThreadSafe false).
        /// </summary>
        private readonly Lazy<IReadOnlyDictionary<string, LabelDefinition>> labelDefinitionLookup;

        private ObservableCollection<LabelDefinitionInfo> selectedLabelTypeValues = new ObservableCollection
            <LabelDefinitionInfo>();
        private readonly IDataAccessClient dataAccessClient;

        public LabelDefinitionsViewModel(
            Document document,
            DocumentManager documentManager,
            IDataAccessClient dataAccessClient,
            IDialogClient dialogClient,
            ISpreadsheetApplicationClient applicationClient,
            ILocationProvider locationProvider,
            ICriteriaAccessFactory criteriaAccessFactory,
            string labelExpression,
            IReportLabelInfoProvider reportLabelInfoProvider) {
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));

            // A fallback provider built from the same clients, used when the caller supplies none.
            var provider = reportLabelInfoProvider ?? new ReportLabelInfoProvider(applicationClient, documentManager, dataAccessClient, locationProvider, this.criteriaAccessFactory);
            var labelInfoResult = provider.GetLabelInfo();

            this.LabelTypes = labelInfoResult.LabelTypes;

            // Must be assigned before LabelExpressionText is set below, because validating a
            // non-blank text reads this lookup's Value.
            this.labelDefinitionLookup = new Lazy<IReadOnlyDictionary<string, LabelDefinition>>(() => this.GetLabelTextToDefinitionLookup(), false);

            var expressionString = labelExpression;
            // Only when no expression is passed: the provider's default is used, a space is
            // appended and the caret goes after it. For example, "Account" (length 7) gives start
            // 8 and text "Account " (length 8). An empty default gives start 1, which the text
            // setter clamps to 0 for "". For a null default the setter body does not run, so start
            // stays 1.
            if (string.IsNullOrEmpty(labelExpression)) {
                expressionString = labelInfoResult.Expression;
                LabelExpressionSelectionStart = string.IsNullOrEmpty(expressionString)
                    ? 1
                    : expressionString.Length + 1;
                if (!string.IsNullOrEmpty(expressionString)) {
                    expressionString += Space;
                }
            }

            // Captured for IsDirty, including any appended space.
            initialExpressionString = expressionString;
            LabelExpressionText = expressionString;
        }

        public LabelDefinitionsViewModel(Document document, DocumentManager documentManager, IDataAccessClient dataAccessClient, IDialogClient dialogClient, ISpreadsheetApplicationClient applicationClient, ILocationProvider locationProvider, ICriteriaAccessFactory criteriaAccessFactory)
            : this(document, documentManager, dataAccessClient, dialogClient, applicationClient, locationProvider, criteriaAccessFactory, null, null) {
        }

        /// <summary>
        /// Re-runs validation every call and returns the fresh result, which is also cached in
        /// isValid.
        /// </summary>
        public bool IsLabelExpressionValid() {
            var isLabelExpressionValid = this.ValidateLabelExpression();
            if (isLabelExpressionValid != this.isValid) {
                this.isValid = isLabelExpressionValid;
            }
            return this.isValid;
        }
        public bool HasErrors { get { return this.InvalidLabelTokens.Count > 0; } }
        /// <summary>
        /// A null or empty name asks for object-level errors and is treated like
        /// LabelExpressionText. Any other property name gets null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName) {
            var returnErrors = this.HasErrors;
            if (!string.IsNullOrEmpty(propertyName) && (propertyName != nameof(this.LabelExpressionText))) {
                returnErrors = false;
            }
            return returnErrors ? this.InvalidLabelTokens : null;
        }

        /// <summary>
        /// Meant as a routed-event handler. If the validator rejects the current selection as an
        /// insertion point, the caret and length are moved to the positions it returns. The event
        /// is then marked handled.
        /// </summary>
        public void ValidateDragDropPosition(object sender, RoutedEventArgs e) {
            var newPosition = this.ValidateInsertionPoint(this.LabelExpressionSelectionStart, this.LabelExpressionSelectionLength);
            if (!newPosition.IsValidInsertionPoint) {
                this.LabelExpressionSelectionStart = newPosition.ValidatedSelectionStart;
                this.LabelExpressionSelectionLength = newPosition.ValidatedSelectionLength;
            }
            if (e != null) {
                e.Handled = true;
            }
        }

        private Dictionary<string, LabelDefinition> GetLabelTextToDefinitionLookup() {
            // ToDictionary throws ArgumentException if two labels across all types share a
            // DisplayText.
            return this.LabelTypes.SelectMany(t => t.Labels).ToDictionary(l => l.DisplayText, l => l.LabelDefinition);
        }

        private void AddInvalidLabelToken(string token) {
            this.InvalidLabelTokens.Add(token);
            // The literal matches nameof(LabelExpressionText), the only property GetErrors reports
            // on.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("LabelExpressionText"));
        }

        private void ClearInvalidLabelTokens() {
            this.InvalidLabelTokens.Clear();
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("LabelExpressionText"));
        }

        private void CloseCommandAction() {
            var selectedLocations = this.locationProvider.GetSelectedLocations();
            // With no selected location nothing is applied and the window stays open.
            if (selectedLocations.IsNullOrEmpty()) {
                return;
            }
            var worksheetClient = this.applicationClient.GetActiveWorkbookClient().GetActiveWorksheetClient();
            var client = new ApplyReportLabelClient(this.applicationClient, this.documentManager, this.dataAccessClient, this.locationProvider, this.criteriaAccessFactory);
            // Waits synchronously for the async apply, passing the labels of all types flattened
            // into one sequence.
            var success = client.ApplyAsync(this.LabelExpressionText, selectedLocations, worksheetClient, LabelTypes.SelectMany(t => t.Labels)).GetAwaiter().GetResult();
            if (success) {
                UserRequestedWindowClose?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private LabelInsertionValidationResult ValidateInsertionPoint(int start, int length) {
            return LabelExpressionValidator.ValidateInsertionPoint(this.LabelExpressionText, start, length);
        }

        private bool ValidateLabelExpression() {
            return this.ValidateLabelExpression(this.LabelExpressionText);
        }

        /// <summary>
        /// Errors are cleared first so tokens from earlier runs never accumulate. ErrorsChanged
        /// fires once for the clear and once per rejected token. A blank or whitespace-only
        /// expression counts as valid without touching the lookup.
        /// </summary>
        private bool ValidateLabelExpression(string labelExpression) {
            // Clear any error status before validate.
            ClearInvalidLabelTokens();
            if (string.IsNullOrWhiteSpace(labelExpression)) {
                // Nothing to validate (empty is OK)
                return true;
            }

            // Known tokens are the lookup's keys, that is, the label display texts.
            var tokenErrors = LabelExpressionValidator.ValidateLabelExpression(
                labelExpression,
                this.labelDefinitionLookup.Value.Keys.ToArray());

            // Update the InvalidateLabelTokens
            foreach (var tokenError in tokenErrors) {
                this.AddInvalidLabelToken(tokenError);
            }

            return !this.HasErrors;
        }
    }
}
