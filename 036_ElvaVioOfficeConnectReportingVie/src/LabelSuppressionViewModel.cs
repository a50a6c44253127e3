namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A class that provides the data binding for the label suppression interface.
    /// </summary>
    public class LabelSuppressionViewModel : INotifyPropertyChanged
    {
        private readonly BindingList<LabelSuppressionRow> labelSuppressions = new BindingList<LabelSuppressionRow>();

        private readonly IWorkbookClient workbookClient;
        private readonly IWorksheetClient worksheetClient;
        private readonly DocumentManager documentManager;
        private readonly DateTime reportDate;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly IApplicationSettings applicationSettings;

        private ILocationInfo selectedLocation;
        private string title;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelSuppressionViewModel" /> class.
        /// </summary>
        /// <param name="workbookClient">The workbook client containing the report part.</param>
        /// <param name="worksheetClient">The worksheet client containing the report part.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="reportDate">The report date.</param>
        /// <param name="instanceInfo">The instance information.</param>
        /// <param name="selectedLocation">The selected location of a cell inside the report region to work with suppressions.</param>
        /// <param name="applicationSettings">The application settings.</param>
        /// <exception cref="ArgumentNullException">
        /// workbookClient
        /// or
        /// worksheetClient
        /// or
        /// documentManager
        /// or
        /// instanceInfo
        /// or
        /// selectedLocation
        /// or
        /// applicationSettings
        /// </exception>
        public LabelSuppressionViewModel(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            DocumentManager documentManager,
            DateTime reportDate,
            ReportInstanceInfo instanceInfo,
            ILocationInfo selectedLocation,
            IApplicationSettings applicationSettings)
        {
            if (selectedLocation is null)
            {
                throw new ArgumentNullException(nameof(selectedLocation));
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportDate = reportDate;
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));

            // This must run after the fields are assigned, because it reads the document manager
            // and both clients. It also runs before subscribing, so loading happens without
            // selection handling.
            this.SetSelectedLocation(selectedLocation);

            this.worksheetClient.SelectionChanged += this.SelectionChanged;
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>occurs when the selection update begins.</summary>
        public event EventHandler SelectionUpdateStarting;

        /// <summary>occurs when the selection update is completed.</summary>
        public event EventHandler SelectionUpdateCompleted;

        /// <summary>
        /// Gets the label suppressions.
        /// </summary>
        /// <value>
        /// The label suppressions.
        /// </value>
        public IEnumerable<LabelSuppressionRow> LabelSuppressions => this.labelSuppressions;

        /// <summary>
        /// Gets or sets the current row.
        /// </summary>
        /// <value>
        /// The current row.
        /// </value>
        public LabelSuppressionRow CurrentRow { get; set; }

        /// <summary>
        /// Gets or sets the index of the current row.
        /// </summary>
        /// <value>
        /// The index of the current row.
        /// </value>
        public int CurrentRowIndex { get; set; }

        /// <summary>
        /// Gets the is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid => this.labelSuppressions.All(s => s.IsValid);

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                // When the title is null, any value, including null, is assigned and raises the
                // change event. Otherwise only an ordinal difference does.
                if (this.title == null || !this.title.Equals(value, StringComparison.Ordinal))
                {
                    this.title = value;
                    this.OnPropertyChanged(nameof(this.Title));
                }
            }
        }

        /// <summary>
        /// Sets the selected location.
        /// </summary>
        /// <param name="locationInfo">The location information.</param>
        /// <exception cref="ArgumentNullException">locationInfo.</exception>
        public void SetSelectedLocation(ILocationInfo locationInfo)
        {
            this.selectedLocation = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));

            this.Title = string.Format(
                CultureInfo.CurrentCulture,
                Properties.Resources.LabelSuppressionTitleFormat,
                LocationHelper.GetCellAddress(this.selectedLocation).Row);

            // Get the location of all the rows to suppress from the document
            Document document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            if (document != null)
            {
                Sheet sheet = document.GetSheet(this.worksheetClient.GetSheetId());
                if (sheet != null)
                {
                    ILocationManager locationManager = this.workbookClient.LocationManager;
                    Location location = locationManager.GetLocation(locationInfo);
                    ReportPart reportPart = location != null ? sheet.GetReportPart(location) : null;

                    // A missing part, a null suppression list, or an empty one loads nothing and
                    // falls through to the blank row.
                    if (reportPart?.Suppressions?.SuppressionLocations?.Count() > 0)
                    {
                        IEnumerable<Location> suppressionLocations = locationManager
                            .GetLocations(reportPart.Suppressions.SuppressionLocations
                                .Select(l => l.LocationInfo));

                        foreach ((CellAddress address, Location l) in suppressionLocations
                            .Select(l => (LocationHelper.GetCellAddress(l), l))
                            .OrderBy(v => v.Item1.Row))
                        {
                            // Only addresses with a nonzero row and column zero are loaded. Each
                            // becomes its own single-cell row, in row order.
                            if (address.Row != 0 && address.Column == 0)
                            {
                                // Add the first cell of each row in the row range to the suppressions
                                this.labelSuppressions.Add(new LabelSuppressionRow(new[] { LocationHelper.GetCellAddress(l.LocationInfo) }));
                            }
                        }
                    }
                }
            }

            // Always add a blank row
            this.AddRow();
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        public void AddRow()
        {
            this.labelSuppressions.Add(new LabelSuppressionRow());
        }

        /// <summary>
        /// Commits the changes.
        /// </summary>
        public void CommitChanges()
        {
            var action = new AddOrUpdatePartSuppressionLocationsAction(
                this.workbookClient,
                this.worksheetClient,
                this.documentManager,
                this.reportDate,
                this.instanceInfo,
                this.labelSuppressions.Where(s => s.IsValid).SelectMany(s => s.SelectedCells),
                this.selectedLocation,
                this.applicationSettings);
            action.Execute();
        }

        /// <summary>
        /// Clean up after a label suppression.
        /// </summary>
        public void Cleanup()
        {
            // The original location is reselected while the handler is still attached. The handler
            // is detached afterwards.
            this.worksheetClient.SelectLocation(this.selectedLocation);
            this.worksheetClient.SelectionChanged -= this.SelectionChanged;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // This also removes the blank row, and no new one is added here.
            this.labelSuppressions.Clear();
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The paired Completed event is raised in the finally block, so it fires on every
            // early return and on exceptions. A null e throws before Starting, so neither event
            // fires.
            this.SelectionUpdateStarting?.Invoke(this, EventArgs.Empty);
            try
            {
                if (e.IsUpdate && e.PreviousSelection != null)
                {
                    // This is a selection update of a selection from this control
                    var previousSelectionLookup = new HashSet<CellAddress>(e.PreviousSelection.Select(l => l.GetCellAddress()));
                    var newSelectionLookup = new HashSet<CellAddress>(e.NewSelection.Select(l => l.GetCellAddress()));

                    // This query stays deferred and is evaluated each time it is enumerated. It
                    // relies on the two hash sets captured above.
                    var addedSelection = newSelectionLookup.Where(l => !previousSelectionLookup.Contains(l));
                    var removedSelection = new HashSet<CellAddress>(previousSelectionLookup.Where(l => !newSelectionLookup.Contains(l)));

                    if (removedSelection.Count > 0 && this.CurrentRow != null)
                    {
                        // All returns true for an empty SelectedCells, so an empty current row
                        // counts as fully deselected and is removed.
                        if (this.CurrentRow.SelectedCells.All(a => removedSelection.Contains(a)))
                        {
                            // The entire current row was deselected, so remove the row entirely
                            this.labelSuppressions.RemoveAt(this.CurrentRowIndex);
                            return;
                        }
                        else if (this.CurrentRow.SelectedCells.All(a => previousSelectionLookup.Contains(a)))
                        {
                            // Some of the current row was deselected, so repopulate the row
                            this.PopulateCurrentRow(
                                this.CurrentRow.SelectedCells
                                    .Where(a => !removedSelection.Contains(a)));
                            return;
                        }

                        // Any removal ends handling here, even when neither branch above applied.
                        // Added cells in the same update are then ignored.
                        return;
                    }
                    else if (addedSelection.Any())
                    {
                        // We added to some kind of selection
                        if (string.IsNullOrEmpty(this.CurrentRow?.Value))
                        {
                            // Add the selection to the current row
                            this.PopulateCurrentRow(addedSelection);
                            return;
                        }
                        else
                        {
                            // Add a new row with the added selection
                            this.labelSuppressions.Insert(this.CurrentRowIndex + 1, new LabelSuppressionRow(addedSelection));
                            return;
                        }
                    }
                }

                // Reached for a fresh selection, or for an update with no previous selection. The
                // whole new selection replaces the current row's cells.
                this.PopulateCurrentRow(e.NewSelection);
            }
            finally
            {
                this.SelectionUpdateCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private void PopulateCurrentRow(IEnumerable<ILocationInfo> selection)
        {
            this.PopulateCurrentRow(selection.Select(i => i.GetCellAddress()));
        }

        private void PopulateCurrentRow(IEnumerable<CellAddress> selection)
        {
            if (this.CurrentRow is LabelSuppressionRow currentRow)
            {
                // Appending the blank row before inserting groups keeps a trailing blank row at
                // the end. The extra groups then land between the current row and that blank row.
                if (this.CurrentRowIndex == this.labelSuppressions.Count - 1 && selection.Any())
                {
                    // Automatically add a new row at the end if the final row is selected
                    this.AddRow();
                }

                // GetCellGroupings is a deferred iterator. ToList runs it once so the count and
                // the indexing see the same groups.
                var rowRanges = GetCellGroupings(selection).ToList();
                if (rowRanges.Count > 0)
                {
                    currentRow.SetSelectedCells(rowRanges[0]);
                    int insertIndex = this.CurrentRowIndex;
                    foreach (var row in rowRanges.Skip(1))
                    {
                        var newRow = new LabelSuppressionRow(row);
                        // The pre-increment places the second and later groups directly after the
                        // current row, in sorted order.
                        this.labelSuppressions.Insert(++insertIndex, newRow);
                    }
                }
            }
        }

        private static IEnumerable<IEnumerable<CellAddress>> GetCellGroupings(IEnumerable<CellAddress> selection)
        {
            var lastAddress = CellAddress.Empty;
            var range = new List<CellAddress>();
            foreach (CellAddress address in selection.OrderBy(a => a.Row).ThenBy(a => a.Column))
            {
                // Cells arrive sorted by row, then column, and a new group starts when the row
                // step plus the column step exceeds 1. For example, (2,1) then (2,3) gives 0 + 2 =
                // 2 and splits, while (2,1) then (3,1) gives 1 and stays in one group. A drop in
                // column can make the sum 0 or negative, which also keeps cells together. The
                // range.Count check keeps the first address from yielding an empty group, whatever
                // CellAddress.Empty holds.
                if (((address.Row - lastAddress.Row) + (address.Column - lastAddress.Column) > 1) && range.Count > 0)
                {
                    yield return range;
                    range = new List<CellAddress>();
                }

                range.Add(address);
                lastAddress = address;
            }

            if (range.Count > 0)
            {
                yield return range;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // An empty name is ignored rather than raised, since WPF treats a null or empty name
            // as all properties changing.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
