/*
 * Keeps a set of boolean, number, text, colour and object settings as typed properties and mirrors
 * them to a key/value store reached through the base SettingsClient. The constructor stores a
 * provider and an optional writer, subscribes to the provider's update event and then fills every
 * property through Initialize, which reads each key with a fallback value. Save writes every
 * property back under the same keys before calling the base Save. The update handler reloads
 * everything unless a save is in progress. Colours are stored as text through ColorTranslator, and
 * Dispose detaches the handler and disposes the provider when it is disposable.
 */
using System;
using System.Drawing;
using System.Text.Json.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Application-level settings provider.
    /// Supports binding application-level settings
    /// to provide ability to persist these settings.
    /// </summary>
    public sealed class ApplicationSettings : ElvaVio.Common.SettingsClient, IApplicationSettings
    {
        #region -- persistance functionality --

        #region Setting key constants

        /// <summary>
        /// Store keys shared by Initialize and Save; a key must be spelled the same in both places
        /// or a saved value is not read back. The strings are the persisted names, so changing one
        /// means values already stored under the old string are no longer read.
        /// </summary>
        private const string AlwaysPromptForExpandOptionsSettingKey = "AlwaysPromptForExpandOptions";
        private const string ClearDataOnSaveSettingKey = "ClearDataOnSave";
        private const string DisplayZeroForNoDataDefaultSettingKey = "DisplayZeroForNoDataDefault";
        private const string ExpandRowsBelowSettingKey = "ExpandRowsBelow";
        private const string ExpandColumnsLeftSettingKey = "ExpandColumnsLeft";
        private const string ExcludeNoDataDescendantsSettingKey = "ExcludeNoDataDescendants";
        private const string ExcludeUncategorizedOnExpandSettingKey = "ExcludeUncategorizedOnExpand";
        private const string ExcludeEliminationOnExpandSettingKey = "ExcludeEliminationOnExpand";
        private const string UpdateReportGroupsOnRefreshSettingKey = "UpdateReportGroupssOnRefresh";
        private const string RefreshOnExpandSettingKey = "RefreshOnExpand";
        private const string UpdateExpandedElementsOnRefreshSettingKey = "UpdateExpandedElementsOnRefresh";
        private const string HideZerosAndBlanksSettingKey = "HideZerosAndBlanks";
        private const string ElementCellsFillColorSettingKey = "ElementCellsFillColor";
        private const string LabelCellsFillColorSettingKey = "LabelCellsFillColor";
        private const string EditableCellFillColorKey = "EditableCellFillColor";
        private const string PendingChangeFontColorKey = "PendingChangeFontColor";
        private const string ErrorChangeFontColorKey = "ErrorChangeFontColor";
        private const string TaskPaneHeightSettingKey = "TaskPaneHeight";
        private const string TaskPaneWidthSettingKey = "TaskPaneWidth";
        private const string TaskPaneDockPositionSettingKey = "TaskPaneDockPosition";
        private const string MessageTaskPaneHeightSettingKey = "MessageTaskPaneHeight";
        private const string MessageTaskPaneWidthSettingKey = "MessageTaskPaneWidth";
        private const string MessageTaskPaneDockPositionSettingKey = "MessageTaskPaneDockPosition";
        private const string DefaultInitialDirectorySettingKey = "DefaultInitialDirectory";
        private const string QueryResultReplacementTextSettingKey = "QueryResultReplacementText";
        private const string WordParagraphPaneHeightSettingKey = "WordParagraphPaneHeight";
        private const string WordParagraphPaneWidthSettingKey = "WordParagraphPaneWidth";
        private const string WordParagraphPaneDockPositionSettingKey = "WordParagraphPaneDockPosition";
        private const string RoundingSettingKey = "Rounding";
        private const string MessageSettingsSettingKey = "MessageSettings";

        #endregion

        #region Setting value default constants

        /// <summary>
        /// Used only to build the MessagesSettings fallback passed in Initialize, so that fallback
        /// shows errors, warnings and information alike.
        /// </summary>
        private const bool DefaultMessageSettingsShowErrors = true;
        private const bool DefaultMessageSettingsShowWarnings = true;
        private const bool DefaultMessageSettingsShowInformation = true;

        #endregion

        #endregion

        #region -- ctor --

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettings"/> class, loading initial settings using 
        /// the specified settings provider and saving any future updates with the given settings writer.
        /// </summary>
        /// <param name="settingsProvider">A <see cref="IPersistedSettingsProvider"/> implementation providing settings.</param>
        /// <param name="settingsWriter">A <see cref="IPersistedSettingsWriter"/> implementation writing any updates.</param>
        public ApplicationSettings(ElvaVio.Common.IPersistedSettingsProvider settingsProvider, ElvaVio.Common.IPersistedSettingsWriter settingsWriter)
        {
            // Assigned first because both the event subscription below and Initialize work through
            // this provider.
            SettingsProvider = ElvaVio.Common.Throw.IfNull(settingsProvider, nameof(settingsProvider));
            // From here on, provider updates reload all properties through OnSettingsUpdated;
            // Dispose removes this handler again.
            SettingsProvider.SettingsUpdated += OnSettingsUpdated;

            // May be null, because the single-argument constructor passes null here; the value is
            // exposed only through the SettingsWriter override.
            SettingsWriter = settingsWriter;

            // Runs last, so every property holds its stored or fallback value once construction
            // returns.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettings"/> class, loading initial settings using 
        /// the specified settings provider.
        /// </summary>
        /// <param name="settingsProvider">A <see cref="IPersistedSettingsProvider"/> implementation providing settings.</param>
        public ApplicationSettings(ElvaVio.Common.IPersistedSettingsProvider settingsProvider)
            : this(settingsProvider, null)
        {
        }

        #endregion

        #region -- settting properties --

        public bool AlwaysPromptForExpandOptions { get; set; }

        public bool ClearDataOnSave { get; set; }
        
        public bool DisplayZeroForNoDataDefault { get; set; }

        public bool ExpandRowsBelow { get; set; }

        public bool ExpandColumnsLeft { get; set; }

        public bool ExcludeNoDataDescendants { get; set; }

        public bool ExcludeUncategorizedOnExpand { get; set; }

        public bool ExcludeEliminationOnExpand { get; set; }

        public bool UpdateReportGroupsOnRefresh { get; set; }

        public bool RefreshOnExpand { get; set; }

        public bool UpdateExpandedElementsOnRefresh { get; set; }

        public bool HideZerosAndBlanks { get; set; }

        /// <summary>
        /// Kept as a plain int and stored as a number, with fallback 37 in Initialize, unlike the
        /// three Color properties below which are stored as text.
        /// </summary>
        public int ElementCellsFillColor { get; set; }

        public int LabelCellsFillColor { get; set; }

        /// <summary>
        /// JSON view of EditableCellsFillColor under the name EditableCellsFillColor, which differs
        /// from the store key EditableCellFillColor used by Save and Initialize; reading calls
        /// ColorTranslator.ToHtml and writing parses with FromHtml.
        /// </summary>
        [JsonPropertyName("EditableCellsFillColor")]
        public string EditableCellsFillColorHtml
        {
            get => ColorTranslator.ToHtml(this.EditableCellsFillColor);
            set => this.EditableCellsFillColor = ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// Hidden from JSON so the colour is serialized once, through the string property above.
        /// </summary>
        [JsonIgnore]
        public Color EditableCellsFillColor { get; set; }

        /// <summary>
        /// Same text round trip as the editable fill colour, but through the private ToString and
        /// FromString helpers, which call the same ColorTranslator methods.
        /// </summary>
        [JsonPropertyName("PendingChangesFontColor")]
        public string PendingChangesFontColorHtml
        {
            get => ToString(this.PendingChangesFontColor);
            set => this.PendingChangesFontColor = FromString(value);
        }

        [JsonIgnore]
        public Color PendingChangesFontColor { get; set; }

        [JsonPropertyName("ErrorChangesFontColor")]
        public string ErrorChangesFontColorHtml
        {
            get => ToString(this.ErrorChangesFontColor);
            set => this.ErrorChangesFontColor = FromString(value);
        }

        [JsonIgnore]
        public Color ErrorChangesFontColor { get; set; }

        /// <summary>
        /// Pane sizes and dock positions are raw ints; Initialize falls back to width 320 and
        /// height 520 for both task panes and to width 600 and height 350 for the WordParagraph
        /// pane.
        /// </summary>
        public int TaskPaneHeight { get; set; }

        public int TaskPaneWidth { get; set; }

        public int TaskPaneDockPosition { get; set; }

        public int MessageTaskPaneHeight { get; set; }

        public int MessageTaskPaneWidth { get; set; }

        public int MessageTaskPaneDockPosition { get; set; }

        public string DefaultInitialDirectory { get; set; }

        public string QueryResultReplacementText { get; set; }

        public int WordParagraphPaneHeight { get; set; }

        public int WordParagraphPaneWidth { get; set; }

        public int WordParagraphPaneDockPosition { get; set; }

        /// <summary>
        /// Read and written through the typed GetValue and SetValue, with Rounding.Thousands as the
        /// fallback.
        /// </summary>
        public Rounding Rounding { get; set; }

        /// <summary>
        /// An object value, so it goes through GetObjectValue and SetObjectValue instead of the
        /// scalar overloads used for every other setting.
        /// </summary>
        public MessagesSettings MessageSettings { get; set; }
        
        #endregion

        /// <inheritdoc />
        public override void Save()
        {
            // Copies each property into the store under its key, pairing each key with the same
            // property Initialize fills from it.
            this.SetValue(AlwaysPromptForExpandOptionsSettingKey, this.AlwaysPromptForExpandOptions);
            this.SetValue(ClearDataOnSaveSettingKey, this.ClearDataOnSave);
            this.SetValue(DisplayZeroForNoDataDefaultSettingKey, this.DisplayZeroForNoDataDefault);
            this.SetValue(ExpandRowsBelowSettingKey, this.ExpandRowsBelow);
            this.SetValue(ExpandColumnsLeftSettingKey, this.ExpandColumnsLeft);
            this.SetValue(ExcludeNoDataDescendantsSettingKey, this.ExcludeNoDataDescendants);
            this.SetValue(ExcludeUncategorizedOnExpandSettingKey, this.ExcludeUncategorizedOnExpand);
            this.SetValue(ExcludeEliminationOnExpandSettingKey, this.ExcludeEliminationOnExpand);
            this.SetValue(UpdateReportGroupsOnRefreshSettingKey, this.UpdateReportGroupsOnRefresh);
            this.SetValue(RefreshOnExpandSettingKey, this.RefreshOnExpand);
            this.SetValue(UpdateExpandedElementsOnRefreshSettingKey, this.UpdateExpandedElementsOnRefresh);
            this.SetValue(HideZerosAndBlanksSettingKey, this.HideZerosAndBlanks);
            this.SetValue(ElementCellsFillColorSettingKey, this.ElementCellsFillColor);
            this.SetValue(LabelCellsFillColorSettingKey, this.LabelCellsFillColor);
            // ToHtml yields a colour name or a #RRGGBB string rather than the 0x hex form of the
            // Initialize fallbacks; FromHtml accepts both forms when the value is read back.
            this.SetValue(EditableCellFillColorKey, ToString(this.EditableCellsFillColor));
            this.SetValue(PendingChangeFontColorKey, ToString(this.PendingChangesFontColor));
            this.SetValue(ErrorChangeFontColorKey, ToString(this.ErrorChangesFontColor));
            this.SetValue(TaskPaneHeightSettingKey, this.TaskPaneHeight);
            this.SetValue(TaskPaneWidthSettingKey, this.TaskPaneWidth);
            this.SetValue(TaskPaneDockPositionSettingKey, this.TaskPaneDockPosition);
            this.SetValue(MessageTaskPaneHeightSettingKey, this.MessageTaskPaneHeight);
            this.SetValue(MessageTaskPaneWidthSettingKey, this.MessageTaskPaneWidth);
            this.SetValue(MessageTaskPaneDockPositionSettingKey, this.MessageTaskPaneDockPosition);
            this.SetValue(DefaultInitialDirectorySettingKey, this.DefaultInitialDirectory);
            this.SetValue(QueryResultReplacementTextSettingKey, this.QueryResultReplacementText);
            this.SetValue(WordParagraphPaneHeightSettingKey, this.WordParagraphPaneHeight);
            this.SetValue(WordParagraphPaneWidthSettingKey, this.WordParagraphPaneWidth);
            this.SetValue(WordParagraphPaneDockPositionSettingKey, this.WordParagraphPaneDockPosition);
            this.SetValue(RoundingSettingKey, this.Rounding);
            this.SetObjectValue(MessageSettingsSettingKey, this.MessageSettings);

            // Called last, so the base class runs only after every value above has been set.
            base.Save();
        }

        /// <inheritdoc />
        protected override ElvaVio.Common.IPersistedSettingsProvider SettingsProvider { get; }

        /// <inheritdoc />
        protected override ElvaVio.Common.IPersistedSettingsWriter SettingsWriter { get; }
        /// <inheritdoc />
        public void Dispose()
        {
            // Detached first so provider updates raised after disposal no longer call Initialize
            // on this instance.
            this.SettingsProvider.SettingsUpdated -= this.OnSettingsUpdated;
            // The provider is treated as owned by this instance and disposed when it implements
            // IDisposable.
            if (this.SettingsProvider is IDisposable disposableProvider)
            {
                disposableProvider.Dispose();
            }
        }

        /// <summary>
        /// Handles the provider's SettingsUpdated event subscribed in the constructor.
        /// </summary>
        private void OnSettingsUpdated(object sender, EventArgs e)
        {
            // Updates raised while IsSaving is true are ignored, so values are not reloaded in the
            // middle of a save; otherwise Initialize overwrites every property, and in-memory
            // changes not yet saved are lost when the store changes.
            if (!this.IsSaving)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// Assigns every property from the store, passing as the second argument of each GetValue
        /// call the fallback for that key. Runs from the constructor and again after each external
        /// update outside a save.
        /// </summary>
        private void Initialize()
        {
            this.AlwaysPromptForExpandOptions = this.GetValue(AlwaysPromptForExpandOptionsSettingKey, false);
            this.ClearDataOnSave = this.GetValue(ClearDataOnSaveSettingKey, true);
            this.DisplayZeroForNoDataDefault = this.GetValue(DisplayZeroForNoDataDefaultSettingKey, true);
            this.ExpandRowsBelow = this.GetValue(ExpandRowsBelowSettingKey, true);
            this.ExpandColumnsLeft = this.GetValue(ExpandColumnsLeftSettingKey, true);
            this.ExcludeNoDataDescendants = this.GetValue(ExcludeNoDataDescendantsSettingKey, true);
            this.ExcludeUncategorizedOnExpand = this.GetValue(ExcludeUncategorizedOnExpandSettingKey, false);
            this.ExcludeEliminationOnExpand = this.GetValue(ExcludeEliminationOnExpandSettingKey, false);
            this.UpdateReportGroupsOnRefresh = this.GetValue(UpdateReportGroupsOnRefreshSettingKey, true);
            this.RefreshOnExpand = this.GetValue(RefreshOnExpandSettingKey, true);
            this.UpdateExpandedElementsOnRefresh = this.GetValue(UpdateExpandedElementsOnRefreshSettingKey, true);
            this.HideZerosAndBlanks = this.GetValue(HideZerosAndBlanksSettingKey, false);
            this.ElementCellsFillColor = this.GetValue(ElementCellsFillColorSettingKey, 37);
            this.LabelCellsFillColor = this.GetValue(LabelCellsFillColorSettingKey, 4);
            // The colour fallbacks are hex strings parsed by FromHtml; a stored string that
            // ColorTranslator cannot parse makes FromHtml throw here, stopping the remaining
            // assignments.
            this.EditableCellsFillColor = FromString(this.GetValue(EditableCellFillColorKey, "0xFFFFFFE0"));
            this.PendingChangesFontColor = FromString(this.GetValue(PendingChangeFontColorKey, "0x0000FF"));
            this.ErrorChangesFontColor = FromString(this.GetValue(ErrorChangeFontColorKey, "0xFF0000"));
            this.TaskPaneHeight = this.GetValue(TaskPaneHeightSettingKey, 520);
            this.TaskPaneWidth = this.GetValue(TaskPaneWidthSettingKey, 320);
            this.TaskPaneDockPosition = this.GetValue(TaskPaneDockPositionSettingKey, 0);
            this.MessageTaskPaneHeight = this.GetValue(MessageTaskPaneHeightSettingKey, 520);
            this.MessageTaskPaneWidth = this.GetValue(MessageTaskPaneWidthSettingKey, 320);
            this.MessageTaskPaneDockPosition = this.GetValue(MessageTaskPaneDockPositionSettingKey, 3);
            this.DefaultInitialDirectory = this.GetValue(DefaultInitialDirectorySettingKey, string.Empty);
            this.QueryResultReplacementText = this.GetValue(QueryResultReplacementTextSettingKey, "n/a");
            this.WordParagraphPaneHeight = this.GetValue(WordParagraphPaneHeightSettingKey, 350);
            this.WordParagraphPaneWidth = this.GetValue(WordParagraphPaneWidthSettingKey, 600);
            this.WordParagraphPaneDockPosition = this.GetValue(WordParagraphPaneDockPositionSettingKey, 4);
            this.Rounding = this.GetValue(RoundingSettingKey, Rounding.Thousands);
            // A new MessagesSettings fallback is built on every call, with the three constants
            // passed in the order errors, warnings, information.
            this.MessageSettings = this.GetObjectValue(MessageSettingsSettingKey, new MessagesSettings(DefaultMessageSettingsShowErrors, DefaultMessageSettingsShowWarnings, DefaultMessageSettingsShowInformation));
        }

        /// <summary>
        /// Thin wrappers so Save, Initialize and the JSON properties share one colour text format;
        /// this ToString is a static overload taking a Color and does not replace object.ToString.
        /// </summary>
        private static string ToString(Color color) => ColorTranslator.ToHtml(color);
        private static Color FromString(string color) => ColorTranslator.FromHtml(color);
    }
}
