/*
 * Backs the display options of a planning sheet: start and end period choices, their offsets or
 * leaf picks, zero-row suppression, version comparison and per-stratum column visibility, mostly
 * written straight into ViewState.ViewStateInfo. The constructor builds a TimeHelper first,
 * because Stratum, the stratum state map, the period choice lists and Initialize all read it, and
 * it mutes PropertyChanged until setup ends. Initialize turns the version's period codes into
 * dates, loads the calendar's columns, calls UpdateState and subscribes to ViewStateInfo changes,
 * so each later change reruns UpdateState. UpdateState derives the view range and validates it
 * against the version range, then either rebuilds the columns from the root periods or hides them
 * until the range is valid again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.OfficeConnect.Planning.Sheets;
using DateTime = System.DateTime;
using Period = ElvaVio.Planning.Client.ExcelPlanning.Period;
using TimeSpan = System.TimeSpan;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn {
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "DisplayOptionsViewModel check must be small and easily integrated in the current code")]
    public class DisplayOptionsViewModel : INotifyPropertyChanged {
        /// <summary>
        /// Start of a period type name for a stratum's current period; GetCurrentLeaf skips these
        /// 15 characters and expects an integer after them, as in "current-strata-2".
        /// </summary>
        const string CurrentStratumPrefix = "current-strata-";
        // View start and end dates are derived whereas the period versionStart's and versionEnd's respective value is directly from the version.
        private DateTime? versionStart, versionEnd, planStart, viewStart, viewEnd;

        /// <summary>
        /// State of each stratum from Stratum downward, keyed by Id and filled once by
        /// GetAvailableStratum; an Id missing from it reads as Unavailable.
        /// </summary>
        private Dictionary<string, StratumState> stratumStates;
        private readonly APSheetType sheetType;
        /// <summary>
        /// Materialized with ToList in the constructor, so the list is fixed at construction.
        /// </summary>
        private readonly IEnumerable<global::ElvaVio.Planning.Client.Period> leafPeriods;
        /// <summary>
        /// Columns taken out of Columns while the range is invalid; UpdateColumns reuses them by
        /// encoded period and then drops the list.
        /// </summary>
        private List<Column> hiddenColumns;
        
        /// <summary>
        /// The view state the options are associated with
        /// </summary>
        public ViewState ViewState { get; }
        public IEnumerable<Version> VersionsTree { get; }
        /// <summary>
        /// Stratum and most derivations read this, so it must be set before GetAvailableStratum and
        /// AddEndingTypes run.
        /// </summary>
        public TimeHelper ClientTimeHelper { get; set; }
        public Stratum Stratum {
            get => ClientTimeHelper.Stratum;
        }
        public IEnumerable<global::ElvaVio.Planning.Client.ExcelPlanning.Period> StartPeriods { get; }
        public IEnumerable<global::ElvaVio.Planning.Client.ExcelPlanning.Period> EndPeriods { get; }

        public global::ElvaVio.Planning.Client.ExcelPlanning.Period StartPeriod {
            get => ViewState.ViewStateInfo.StartPeriod;
            set {
                if (ViewState != null) {
                    ViewState.ViewStateInfo.StartPeriod = value;
                }
            }
        }

        public global::ElvaVio.Planning.Client.ExcelPlanning.Period EndPeriod {
            get => ViewState?.ViewStateInfo.EndPeriod;
            set {
                if (ViewState != null) {
                    ViewState.ViewStateInfo.EndPeriod = value;
                }
            }
        }
        /// <summary>
        /// Replaced by InitializeColumns; after that, UpdateColumns and UpdateState refill or clear
        /// it in place.
        /// </summary>
        public ColumnCollection Columns { get; set; }
        public IEnumerable<global::ElvaVio.Planning.Client.Period> LeafPeriods { 
            get => leafPeriods;
        }

        private global::ElvaVio.Planning.Client.Period comparisonPeriod;
        /// <summary>
        /// Setting this writes the period's encoded key into the comparison root time, or null for
        /// a null period; with no comparison info only the field changes.
        /// </summary>
        public global::ElvaVio.Planning.Client.Period ComparisonPeriod {
            get => this.comparisonPeriod;
            set {
                this.comparisonPeriod = value;
                if (ViewState.ViewStateInfo?.Time?.Calendar.VersionComparisonInfo != null) {
                    ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.RootTime = this.comparisonPeriod?.EncodedTimePeriod;
                }
            }
        }

        private bool showStartOffSet, showEndOffset, showStartLeaf, showEndLeaf, showColumns;
        /// <summary>
        /// The Show flags are set only by UpdateState and raise a change on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool ShowStartOffSet {
            get => this.showStartOffSet;
            private set {
                this.showStartOffSet = value;
                OnPropertyChanged();
            }
        }
        public bool ShowEndOffset {
            get => this.showEndOffset;
            private set {
                this.showEndOffset = value;
                OnPropertyChanged();
            }
        }
        public bool ShowStartLeaf {
            get => this.showStartLeaf;
            private set {
                this.showStartLeaf = value;
                OnPropertyChanged();
            }
        }
        public bool ShowEndLeaf {
            get => this.showEndLeaf;
            private set {
                this.showEndLeaf = value;
                OnPropertyChanged();
            }
        }
        public bool ShowColumns {
            get => this.showColumns;
            private set {
                this.showColumns = value;
                OnPropertyChanged();
            }
        }
        private Suppression propertyChangedSuppression = new Suppression();

        private bool isStateValid;

        /// <summary>
        /// Raises a change only when the value differs. UpdateState sets it from the date range,
        /// and UpdateColumnsHeaderSelected and ValidateSelections reset it from whether any column
        /// shows a stratum.
        /// </summary>
        public bool IsStateValid { 
            get => this.isStateValid;

            private set {
                if (this.isStateValid != value) {
                    this.isStateValid = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private String validationText = string.Empty;
        /// <summary>
        /// Keeps the last error message; UpdateState clears it only when both range ends exist and
        /// pass every check.
        /// </summary>
        public String ValidationText {
            get => this.validationText;

            private set {
                this.validationText = value;
                this.OnPropertyChanged();
            }
        }

        private global::ElvaVio.Planning.Client.Period selectedStartLeaf;
        /// <summary>
        /// Returns null unless the start period type is Leaf; UpdateState stores the leaf found for
        /// the start period's Value.
        /// </summary>
        public global::ElvaVio.Planning.Client.Period SelectedStartLeaf {
            get {
                if (StartPeriod.CalendarPeriodType != CalendarPeriodType.Leaf) {
                    return null;
                }
                return this.selectedStartLeaf;
            }
            set {
                this.selectedStartLeaf = value;
            }
        }

        private global::ElvaVio.Planning.Client.Period selectedEndLeaf;
        public global::ElvaVio.Planning.Client.Period SelectedEndLeaf {
            get {
                if (EndPeriod.CalendarPeriodType != CalendarPeriodType.Leaf) {
                    return null;
                }
                return this.selectedEndLeaf;
            }
            set {
                this.selectedEndLeaf = value;
            }
        }

        /// <summary>
        /// The ZeroSuppression object is created on first write; reading with none present gives
        /// false.
        /// </summary>
        public bool SuppressZeroRows {
            get => ViewState.ViewStateInfo.ZeroSuppression?.IsSuppressed ?? false;
            set {
                if (ViewState.ViewStateInfo.ZeroSuppression == null) {
                    ViewState.ViewStateInfo.ZeroSuppression = new ZeroSuppression();
                }
                ViewState.ViewStateInfo.ZeroSuppression.IsSuppressed = value;
                OnPropertyChanged();
            }
        }

        public bool AllowZeroRowSuppression => this.sheetType != APSheetType.SourceView;

        /// <summary>
        /// Only plan and edit views get version comparison; Initialize creates comparison info only
        /// for these.
        /// </summary>
        public bool AllowVersionComparison => this.sheetType == APSheetType.PlanView || this.sheetType == APSheetType.EditView;

        /// <summary>
        /// Filled by popping the stack GetPeriods builds, so it runs from the deepest descendant of
        /// info.Stratum up to info.Stratum itself.
        /// </summary>
        public Collection<Stratum> Strata { get; }
        /// <summary>
        /// One flag per stratum index plus one extra, rebuilt by UpdateColumnsHeaderSelected
        /// without raising PropertyChanged.
        /// </summary>
        public Collection<bool> HeaderSelectionStates { get; private set; }
        internal StratumState GetStratumState(Stratum stratum) {
            if (stratum == null) {
                throw new ArgumentNullException(nameof(stratum));
            }
            return this.GetStratumState(stratum.Id);
        }
        /// <summary>
        /// Ids not in the map, such as strata outside the chain below Stratum, count as
        /// Unavailable.
        /// </summary>
        internal StratumState GetStratumState(string stratumId) {
            if (!this.stratumStates.TryGetValue(stratumId, out StratumState state)) {
                return StratumState.Unavailable;
            }

            return state;
        }

        public DisplayOptionsViewModel(DisplayOptionsInfo info) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }
            if (info.ViewState == null) {
                throw new ArgumentException("The ViewState can't be null", "info");
            }
            if (info.Version == null) {
                throw new ArgumentException("The Version can't be null", "info");
            }
            if (info.Instance == null) {
                throw new ArgumentException("The Instance can't be null", "info");
            }
            try {
                // Events are muted for the whole setup so listeners see none of the partial state;
                // the finally block resumes them even when a step throws.
                this.propertyChangedSuppression.Suppress();
                this.ViewState = info.ViewState;
                this.sheetType = info.SheetType;
                this.VersionsTree = info.VersionsTree ?? System.Linq.Enumerable.Empty<Version>();
                // Built first because Stratum, GetAvailableStratum, AddEndingTypes and Initialize
                // all read it.
                this.ClientTimeHelper = new TimeHelper(info.Stratum, info.Periods, info.HighestStratum);
                this.leafPeriods = this.ClientTimeHelper.LeafPeriods.ToList();
                this.stratumStates = GetAvailableStratum(info.HighestStratum, info.LowestStratum);
                this.Strata = new Collection<Stratum>();
                Stack<Stratum> displayedStrata = new Stack<Stratum>();
                GetPeriods(displayedStrata, info.Stratum);
                while (displayedStrata.Count > 0) {
                    var value = displayedStrata.Pop();
                    this.Strata.Add(value);
                }

                // These lists consult stratumStates, so they must follow GetAvailableStratum.
                this.StartPeriods = this.GetStartPeriods(this.StartPeriod);
                this.EndPeriods = this.GetEndPeriods(this.EndPeriod);
                this.Initialize(info.Version);
            } finally {
                this.propertyChangedSuppression.Resume();
            }
        }

        /// <summary>
        /// Expects a non-null stratum: the first one is pushed and dereferenced before any check,
        /// then each child is pushed until ChildStratum is null.
        /// </summary>
        private static void GetPeriods(Stack<Stratum> periodsStack, Stratum stratum) {
            Stratum child;
            do {
                periodsStack.Push(stratum);
                child = stratum.ChildStratum;
                stratum = child;
            } while (child != null);
        }
        /// <summary>
        /// While suppressed, notifications are dropped rather than queued, so nothing is replayed
        /// after Resume.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (this.propertyChangedSuppression.IsSuppressed) {
                return;
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Offers start of version and start of plan, followed by the per-stratum current choices
        /// and the leaf choice from AddEndingTypes.
        /// </summary>
        private IEnumerable<global::ElvaVio.Planning.Client.ExcelPlanning.Period> GetStartPeriods(global::ElvaVio.Planning.Client.ExcelPlanning.Period existingPeriod) {
            List<global::ElvaVio.Planning.Client.ExcelPlanning.Period> types = new List<global::ElvaVio.Planning.Client.ExcelPlanning.Period>(new[] {
                global::ElvaVio.Planning.Client.ExcelPlanning.Period.StartOfVersion,
                global::ElvaVio.Planning.Client.ExcelPlanning.Period.StartOfPlan
            });
            AddEndingTypes(types);
            // Set the selected display name to the existing value
            UpdateValues(existingPeriod, types);
            return types;
        }

        /// <summary>
        /// Each entry whose PeriodTypeName equals the existing period's is replaced by that
        /// existing instance, after it takes the entry's display name, so the choice list holds the
        /// same object as the view state. With no match the list is unchanged.
        /// </summary>
        private static void UpdateValues(Period existingPeriod, List<Period> types) {
            for (var i = 0; i < types.Count; i++) {
                var availablePeriodInList = types[i];
                if (existingPeriod.PeriodTypeName == availablePeriodInList.PeriodTypeName) {
                    existingPeriod.DisplayName = availablePeriodInList.DisplayName;
                    types[i] = existingPeriod;
                }
            }
        }

        /// <summary>
        /// Adds a current-period choice for Stratum and for each Available child below it, then one
        /// leaf choice for the last stratum reached. If Year has an Available Quarter whose child
        /// Month is Locked, the list gains current Year, current Quarter and leaf Quarter.
        /// </summary>
        private void AddEndingTypes(List<Period> types) {
            if (this.Stratum == null) {
                return;
            }

            // Always include the leaf stratum.
            var stratum = this.Stratum;
            while (stratum != null) {
                types.Add(Period.GetCurrentPeriod(stratum));
                // Stops at the first stratum whose child is missing or not Available, so locked or
                // unavailable strata never appear as choices.
                if (stratum.ChildStratum == null || this.GetStratumState(stratum.ChildStratum) != StratumState.Available) {
                    types.Add(Period.GetLeafPeriod(stratum));
                    break;
                }
                stratum = stratum.ChildStratum;
            }
        }

        /// <summary>
        /// Reads 0 when there is no start period; the setter raises a change even when it has
        /// nothing to write.
        /// </summary>
        public int StartOffset {
            get => StartPeriod?.Value ?? 0;
            set {
                if (StartPeriod!=null) {
                    StartPeriod.Value = value;
                }

                OnPropertyChanged();
            }
        }
        public int EndOffset {
            get => EndPeriod?.Value ?? 0;
            set {
                if (EndPeriod!=null) {
                    EndPeriod.Value = value;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built the same way as GetStartPeriods, with end of version and next as the fixed
        /// choices.
        /// </summary>
        private IEnumerable<Period> GetEndPeriods(Period existingPeriod) {
            List<Period> types = new List<Period>(new[] {
                Period.EndOfVersion,
                Period.Next
            });
            AddEndingTypes(types);
            UpdateValues(existingPeriod, types);
            return types;
        }

        private void Initialize(Version version) {
            if (this.AllowVersionComparison) {
                // Comparison info is created only when absent, rooted at the first root period;
                // both comparison versions start at the first version in the tree, if there is
                // one.
                if (this.ViewState.ViewStateInfo?.Time?.Calendar.VersionComparisonInfo == null) {
                    ViewState.ViewStateInfo.Time.Calendar.SetVersionComparisonInfo(new VersionComparisonInfo(this.ClientTimeHelper.RootPeriods.First().EncodedTimePeriod));
                    var firstVersion = VersionsTree.FirstOrDefault();
                    if (firstVersion != null) {
                        ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion1.Id = firstVersion.Id;
                        ViewState.ViewStateInfo.Time.Calendar.VersionComparisonInfo.ComparisonVersion2.Id = firstVersion.Id;
                    }
                }
            }

            StartPeriod = this.ViewState.ViewStateInfo.StartPeriod;
            EndPeriod = this.ViewState.ViewStateInfo.EndPeriod;
            // From here on each ViewStateInfo change reruns UpdateState and is passed on under the
            // same property name.
            this.ViewState.ViewStateInfo.PropertyChanged += this.ViewStateOnPropertyChanged;

            // Each version date has a fallback code: LeftScroll before StartScroll, EndPlan before
            // EndVersion, StartPlan before StartVersion. A code that is empty or matches no period
            // leaves the date null.
            var start = string.IsNullOrEmpty(version.LeftScroll) ? version.StartScroll : version.LeftScroll;
            if (!string.IsNullOrEmpty(start)) {
                var period = this.ClientTimeHelper.GetPeriodWithCode(start);
                if (period != null) {
                    this.versionStart = period.StartDate;
                }
            }
            var end = string.IsNullOrEmpty(version.EndPlan) ? version.EndVersion : version.EndPlan;
            if (!string.IsNullOrEmpty(end)) {
                var period = this.ClientTimeHelper.GetPeriodWithCode(end);
                if (period != null) {
                    // The end date is stepped back one day from the period's EndDate: an EndDate
                    // of 1 February gives 31 January.
                    this.versionEnd = period.EndDate.Subtract(TimeSpan.FromDays(1));
                }
            }

            var planStartCode = string.IsNullOrEmpty(version.StartPlan) ? version.StartVersion : version.StartPlan;
            if (!string.IsNullOrEmpty(planStartCode)) {
                var period = this.ClientTimeHelper.GetPeriodWithCode(planStartCode);
                if (period != null) {
                    this.planStart = period.StartDate;
                }
            }

            // Reads the root time held by the comparison info, whether it was just created or
            // already present.
            ComparisonPeriod = GetComparisonPeriod();

            // InitializeColumns runs before UpdateState, while viewStart and viewEnd are still
            // null, so every calendar column is loaded; UpdateState then rebuilds them for the
            // computed range when it is valid.
            this.InitializeColumns();
            this.UpdateState();
        }

        private void InitializeColumns() {
            this.Columns = new ColumnCollection();
            foreach (var col in this.ViewState?.ViewStateInfo?.Time?.Calendar.Columns) {
                var period = this.ClientTimeHelper.GetPeriodByEncodedKey(col.EncodedTimePeriod);
                // A column is skipped when its period ends at or before the view start or begins
                // after the view end.
                if (this.viewStart != null && this.viewStart >= period.EndDate) {
                    continue;
                }
                if (this.viewEnd != null && this.viewEnd < period.StartDate) {
                    continue;
                }

                // Missing labels are filled from the period name, which stays null if the key
                // matches no period.
                if (string.IsNullOrEmpty(col.RootTimePeriodLabel)) {
                    col.RootTimePeriodLabel = this.ClientTimeHelper.GetPeriodByEncodedKey(col.EncodedTimePeriod)?.Name;
                }

                this.Columns.Add(new Column(col, this.Stratum));
            }
            this.ShowColumns = this.Columns.Any();
            // Subscribed after the initial adds so they trigger no header updates;
            // UpdateColumnsHeaderSelected is called once instead.
            this.Columns.ListChanged += this.ColumnsOnListChanged;
            this.UpdateColumnsHeaderSelected();
        }

        private void UpdateColumns() {
            // Visible and hidden columns are indexed by their planning column's encoded period, so
            // the settings of columns still in range survive the rebuild; a repeated key makes
            // ToDictionary throw.
            var existing = this.Columns.Concat(this.hiddenColumns ?? Enumerable.Empty<Column>()).Where(c => !string.IsNullOrEmpty(c.EncodedTimePeriod)).ToDictionary(c => c.PlanningColumn.EncodedTimePeriod);
            this.hiddenColumns = null;
            this.Columns.Clear();
            // Both lists are cleared and refilled together so the view model's columns and the
            // calendar's columns stay in step.
            this.ViewState.ViewStateInfo.Time.Calendar.Columns.Clear();
            // Columns are relative to the root when the start is a plan or current period, both of
            // which take offsets.
            var asOffsets = StartPeriod.CalendarPeriodType == CalendarPeriodType.Plan || StartPeriod.CalendarPeriodType == CalendarPeriodType.Current;
            foreach (var p in this.ClientTimeHelper.RootPeriods) {
                if (this.viewStart != null && this.viewStart >= p.EndDate) {
                    continue;
                }
                if (this.viewEnd != null && this.viewEnd < p.StartDate) {
                    continue;
                }
                Column col;
                if (!existing.TryGetValue(p.EncodedTimePeriod, out col)) {
                    col = new Column(new global::ElvaVio.Planning.Client.ExcelPlanning.Column(p, this.Stratum, asOffsets), this.Stratum);
                } else {
                    col.PlanningColumn.IsRelativeRoot = asOffsets;
                }

                // Locked or Unavailable strata are turned off and hidden on every column, whether
                // reused or new.
                foreach (var strataInfo in col.StrataVisibilityInfo.Where(s => this.GetStratumState(s.Id) != StratumState.Available)) {
                    strataInfo.Enabled = false;
                    strataInfo.Visible = false;
                }
                col.FixOrderVisibility(this.ClientTimeHelper.Stratum);
                this.Columns.Add(col);
                this.ViewState.ViewStateInfo.Time.Calendar.Columns.Add(col.PlanningColumn);
            }

            this.ShowColumns = this.Columns.Count > 0;
            this.UpdateColumnsHeaderSelected();
        }

        private void ColumnsOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs) {
            this.UpdateColumnsHeaderSelected();
        }

        /// <summary>
        /// A header flag stays true only if every column shows that stratum and the stratum is
        /// Available: with two columns showing stratum 0 but only one showing stratum 1, the flags
        /// begin true, false. With no columns all flags stay true and IsStateValid becomes false.
        /// </summary>
        private void UpdateColumnsHeaderSelected() {
            bool isValid = false;
            var headerStates = Enumerable.Repeat(true, this.Strata.Count + 1).ToList();
            foreach (var col in this.Columns) {
                for (int i = 0, count = col.StrataVisibilityInfo.Count; i < count; i++) {
                    var value = col.StrataVisibilityInfo[i].Visible;
                    // If strata is locked/unavailable, ignore it for validation
                    var isStrataAvailable = this.GetStratumState(col.StrataVisibilityInfo[i].Id) != StratumState.Available;
                    headerStates[i] &= isStrataAvailable ? false : value;
                    // Any visible entry makes the state valid, even for a stratum that is not
                    // Available.
                    if (!isValid && value) {
                        isValid = true;
                    }
                }
            }

            this.HeaderSelectionStates = new Collection<bool>(headerStates);
            this.IsStateValid = isValid;
        }
        /// <summary>
        /// Checks visibility only, ignoring stratum state; the break just moves on to the next
        /// column. After an invalid range has emptied Columns this gives false.
        /// </summary>
        public void ValidateSelections() {
            var isValid = false;
            foreach (var col in this.Columns) {
                for (int i = 0, count = col.StrataVisibilityInfo.Count; i < count; i++) {
                    if (col.StrataVisibilityInfo[i].Visible) {
                        isValid = true;
                        break;
                    }
                }
            }
            this.IsStateValid = isValid;
        }

        /// <summary>
        /// With no comparison info, a null key is passed to the helper.
        /// </summary>
        private global::ElvaVio.Planning.Client.Period GetComparisonPeriod() {
            return this.ClientTimeHelper.GetPeriodByEncodedKey(this.ViewState?.ViewStateInfo.Time.Calendar.VersionComparisonInfo?.RootTime);
        }

        private void ViewStateOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
            this.UpdateState();
            this.OnPropertyChanged(propertyChangedEventArgs.PropertyName);
        }

        private void UpdateState() {
            // Nothing is derived until the start period and its type exist.
            if(ViewState?.ViewStateInfo?.StartPeriod?.CalendarPeriodType == null) {
                return;
            }

            // Only allow for one of the start/end selection methods to be available
            this.ShowStartOffSet = IsOffsetPeriod(this.ViewState.ViewStateInfo.StartPeriod.CalendarPeriodType);
            this.ShowStartLeaf = this.ViewState.ViewStateInfo.StartPeriod.CalendarPeriodType == CalendarPeriodType.Leaf;
            this.ShowEndOffset = IsOffsetPeriod(this.ViewState.ViewStateInfo.EndPeriod.CalendarPeriodType);
            this.ShowEndLeaf = this.ViewState.ViewStateInfo.EndPeriod.CalendarPeriodType == CalendarPeriodType.Leaf;

            global::ElvaVio.Planning.Client.Period leaf;

            // Types not handled here leave viewStart at its previous value, and so does a plan
            // start when planStart is null.
            switch (this.ViewState.ViewStateInfo.StartPeriod.CalendarPeriodType) {
                case CalendarPeriodType.Version:
                    this.viewStart = this.versionStart;
                    break;
                case CalendarPeriodType.Plan:
                    // With offset for plan
                    if (this.planStart != null) {
                        // Plan start: the leaf GetLeafWithOffset returns for planStart with the
                        // start period's Value as the offset.
                        var current = this.ClientTimeHelper.GetLeafWithOffset(this.planStart.Value, this.ViewState.ViewStateInfo.StartPeriod.Value);
                        this.viewStart = current?.StartDate;
                    }
                    break;
                case CalendarPeriodType.Current:
                    leaf = GetCurrentLeaf(this.ViewState.ViewStateInfo.StartPeriod, true);
                    this.viewStart = leaf?.StartDate;
                    break;
                case CalendarPeriodType.Leaf:
                    leaf = this.ClientTimeHelper.GetLeafPeriodForTimeslot(this.ViewState.ViewStateInfo.StartPeriod.Value);
                    this.viewStart = leaf?.StartDate;
                    // The setter raises no change, so the leaf picker is notified here.
                    this.SelectedStartLeaf = leaf;
                    this.OnPropertyChanged(nameof(SelectedStartLeaf));
                    break;
            }

            // Without an end period the method stops here, leaving validity, validation text and
            // columns as they were.
            if(ViewState.ViewStateInfo.EndPeriod?.CalendarPeriodType == null) {
                return;
            }

            switch (this.ViewState.ViewStateInfo.EndPeriod.CalendarPeriodType) {
                case CalendarPeriodType.EndOfVersion:
                    this.viewEnd = this.versionEnd;
                    break;
                case CalendarPeriodType.Next:
                    // With offset
                    if (this.viewStart != null) {
                        // A next end counts its offset from the view start resolved above, so it
                        // depends on the start case.
                        var next = this.ClientTimeHelper.GetLeafWithOffset(this.viewStart.Value, this.ViewState.ViewStateInfo.EndPeriod.Value);
                        this.viewEnd = next?.StartDate;
                    }
                    break;
                case CalendarPeriodType.Current:
                    var result = GetCurrentLeaf(this.ViewState.ViewStateInfo.EndPeriod, false);
                    this.viewEnd = result?.StartDate;
                    break;
                case CalendarPeriodType.Leaf:
                    var leaf2 = this.ClientTimeHelper.GetLeafPeriodForTimeslot(this.ViewState.ViewStateInfo.EndPeriod.Value);
                    this.SelectedEndLeaf = leaf2;
                    // viewEnd is the leaf's start date, as in every end case except end of
                    // version.
                    this.viewEnd = leaf2?.StartDate;
                    this.OnPropertyChanged(nameof(SelectedEndLeaf));
                    break;
            }

            // Valid needs both ends, a start not after the end, and the range inside the version
            // dates; a null versionStart or versionEnd makes its comparison false, so that check
            // cannot fail.
            this.IsStateValid = true;
            if (this.viewStart != null && this.viewEnd != null) {
                if (this.viewStart > this.viewEnd) {
                    this.ValidationText = Strings.ViewStartMustPrecedeVersionEndError;
                    this.IsStateValid = false;
                } else if (this.viewStart < this.versionStart || this.viewEnd > this.versionEnd) {
                    this.ValidationText = Strings.TimeRangeMustOverlapVersionError;
                    this.IsStateValid = false;
                } else if (!string.IsNullOrEmpty(this.ValidationText)){
                    this.ValidationText = string.Empty;
                }
            } else {
                this.ValidationText = Strings.TimeRangeMustOverlapVersionError;
                this.IsStateValid = false;
            }

            if (this.IsStateValid) {
                // UpdateColumns also reruns UpdateColumnsHeaderSelected, which sets IsStateValid
                // back to false when no stratum is shown.
                this.UpdateColumns();
            } else {
                // An invalid range shows no columns, while the calendar's columns are left as they
                // were. The removed columns are kept so a later valid range can reuse them.
                if (this.Columns.Count > 0) {
                    this.hiddenColumns = this.Columns.ToList();
                }
                this.Columns.Clear();
            }
            this.ShowColumns = this.Columns.Count > 0;
        }

        /// <summary>
        /// Only the length is checked before the prefix is cut off: "current-strata-2" yields "2",
        /// which is passed on as text. Names no longer than the prefix, or with a tail that is not
        /// an integer, give null. A Value of 0 returns the current leaf itself; any other Value
        /// asks GetLeafWithOffset from that leaf's start date.
        /// </summary>
        private global::ElvaVio.Planning.Client.Period GetCurrentLeaf(Period Period, bool isStartPeriod) {
            var strat = Period.PeriodTypeName;
            if (strat.Length <= CurrentStratumPrefix.Length) {
                return null;
            }
            strat = strat.Substring(CurrentStratumPrefix.Length);
            if (!int.TryParse(strat, out _)) {
                return null;
            }
            var leaf = this.ClientTimeHelper.GetLeafPeriodForCurrentStratum(strat, isStartPeriod);
            if (leaf == null) {
                return null;
            }
            return Period.Value == 0 ? leaf : this.ClientTimeHelper.GetLeafWithOffset(leaf.StartDate, Period.Value);

        }

        /// <summary>
        /// Walks down from Stratum. Strata down to and including highestStratum are Available,
        /// those below it Locked, and those below lowestStratum Unavailable, which wins over
        /// Locked; if neither is met, every stratum is Available. For Year, Quarter, Month, Week
        /// with highest Quarter and lowest Month: Year and Quarter Available, Month Locked, Week
        /// Unavailable. Dictionary.Add throws on a repeated Id.
        /// </summary>
        private Dictionary<string, StratumState> GetAvailableStratum(Stratum highestStratum, Stratum lowestStratum) {
            Dictionary<string, StratumState> result = new Dictionary<string, StratumState>();
            Stratum current = this.Stratum;
            var lockedAfter = false;
            var lockedBefore = false;
            while(current != null) {
                if (lockedAfter) {
                    result.Add(current.Id, StratumState.Unavailable);
                } else if (lockedBefore) {
                    result.Add(current.Id, StratumState.Locked);
                } else {
                    result.Add(current.Id, StratumState.Available);
                }
                lockedAfter |= current == lowestStratum;
                lockedBefore |= current == highestStratum;
                current = current.ChildStratum;
            }
            return result;
        }

        /// <summary>
        /// Types that take a numeric offset and so show the offset input instead of the leaf
        /// picker.
        /// </summary>
        private static bool IsOffsetPeriod(CalendarPeriodType calendarPeriodType) {
            return calendarPeriodType == CalendarPeriodType.Plan ||
                calendarPeriodType == CalendarPeriodType.Current ||
                calendarPeriodType == CalendarPeriodType.Next;
        }
    }
}
