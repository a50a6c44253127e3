using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// View model of the find and replace task pane of one workbook. The find tree holds the
    /// elements to look for, the replace tree the elements to put in their place; the commands
    /// take their parameters in the order the find and replace commands read them.
    /// </summary>
    public class FindReplaceViewModel : INotifyPropertyChanged
    {
        /// <summary>Column of the result table that holds the location a row points at.</summary>
        public const string LocationColumnName = "LocationPart";

        /// <summary>Column of the result table that holds the sheet name.</summary>
        public const string SheetColumnName = "Sheet";

        /// <summary>Column of the result table that holds the cell address.</summary>
        public const string CellColumnName = "Cell";

        /// <summary>Column of the result table that holds the outcome of a replacement.</summary>
        public const string MessageColumnName = "Message";

        /// <summary>Column of the result table that tells whether a replacement succeeded.</summary>
        public const string SuccessColumnName = "Success";

        private readonly ITreeManager<ITreeItem> treeManager;
        private readonly ElementTreeBuildInfo buildInfo;
        private readonly ICursorProvider cursorProvider;
        private IEnumerable<TreeItem> selectedFindItems = Enumerable.Empty<TreeItem>();
        private IEnumerable<TreeItem> selectedReplaceItems = Enumerable.Empty<TreeItem>();
        private bool isReplaceMode;
        private bool isReplaceResult;
        private bool findInWorkbook;
        private bool removeOnReplace;
        private FindReplaceResult result;

        public FindReplaceViewModel(
            ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient,
            IFindReplaceService findReplaceService,
            IDialogClient dialogClient,
            IWorkbookClient workbookClient,
            ITreeManager<ITreeItem> treeManager,
            ElementTreeBuildInfo buildInfo,
            bool areLabelsSupported,
            ICursorProvider cursorProvider)
        {
            Throw.IfNull(taskPaneContainerClient, nameof(taskPaneContainerClient));
            Throw.IfNull(findReplaceService, nameof(findReplaceService));
            Throw.IfNull(dialogClient, nameof(dialogClient));
            Throw.IfNull(workbookClient, nameof(workbookClient));
            this.treeManager = Throw.IfNull(treeManager, nameof(treeManager));
            this.buildInfo = Throw.IfNull(buildInfo, nameof(buildInfo));
            this.cursorProvider = cursorProvider;
            this.AreLabelsSupported = areLabelsSupported;

            this.FindNextCommand = new FindNextCommand(findReplaceService, workbookClient, dialogClient);
            this.FindAllCommand = new FindAllCommand(findReplaceService, dialogClient, locations => this.ShowFindResult((IEnumerable<Location>)locations));
            this.ReplaceCommand = new ReplaceCommand(findReplaceService, workbookClient, dialogClient);
            this.ReplaceAllCommand = new ReplaceAllCommand(findReplaceService, dialogClient, results => this.ShowReplaceResult((IEnumerable<ReportPartReplaceResult>)results));
            this.SelectLocationCommand = new SelectLocationCommand(workbookClient);
            this.CloseCommand = new CloseFindReplaceCommand(taskPaneContainerClient, workbookClient.Identity);

            this.FindTree = this.BuildTree();
            this.ReplaceTree = this.BuildTree();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets a value indicating whether report labels can be found and replaced too.</summary>
        public bool AreLabelsSupported { get; }

        /// <summary>Gets the tree of the elements to find.</summary>
        public ObservableCollection<TreeItem> FindTree { get; }

        /// <summary>Gets the tree of the elements to replace the found ones with.</summary>
        public ObservableCollection<TreeItem> ReplaceTree { get; }

        public ICommand FindNextCommand { get; }

        public ICommand FindAllCommand { get; }

        public ICommand ReplaceCommand { get; }

        public ICommand ReplaceAllCommand { get; }

        public ICommand SelectLocationCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>Gets or sets the items selected in the find tree.</summary>
        public IEnumerable<TreeItem> SelectedFindItems
        {
            get => this.selectedFindItems;
            set
            {
                this.selectedFindItems = value ?? Enumerable.Empty<TreeItem>();
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the items selected in the replace tree.</summary>
        public IEnumerable<TreeItem> SelectedReplaceItems
        {
            get => this.selectedReplaceItems;
            set
            {
                this.selectedReplaceItems = value ?? Enumerable.Empty<TreeItem>();
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether the pane shows the replace part.</summary>
        public bool IsReplaceMode
        {
            get => this.isReplaceMode;
            set
            {
                this.isReplaceMode = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether the whole workbook is searched rather than the active sheet.</summary>
        public bool FindInWorkbook
        {
            get => this.findInWorkbook;
            set
            {
                this.findInWorkbook = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether the found elements are removed instead of replaced.</summary>
        public bool RemoveOnReplace
        {
            get => this.removeOnReplace;
            set
            {
                this.removeOnReplace = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets a value indicating whether the result shown comes from a replacement.</summary>
        public bool IsReplaceResult
        {
            get => this.isReplaceResult;
            private set
            {
                this.isReplaceResult = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets the result of the last find all or replace all.</summary>
        public FindReplaceResult Result
        {
            get => this.result;
            private set
            {
                this.result = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets the parameter of the find commands: the scope and the items to find.</summary>
        public object FindParameter => new object[] { this.FindInWorkbook, this.SelectedFindItems.ToArray() };

        /// <summary>Gets the parameter of the replace commands: the scope, the items to find, the replacements and the remove mode.</summary>
        public object ReplaceParameter => new object[] { this.FindInWorkbook, this.SelectedFindItems.ToArray(), this.SelectedReplaceItems.ToArray(), this.RemoveOnReplace };

        public void CleanUp()
        {
            this.FindTree.CleanUp();
            this.ReplaceTree.CleanUp();
            this.PropertyChanged = null;
        }

        private ObservableCollection<TreeItem> BuildTree()
        {
            var options = new ElementTreeOptions<ITreeItem>
            {
                TreeOptions = ElementTreeContentOptions.IncludeDateParts | ElementTreeContentOptions.IncludeRelativeTimeNode,
                SelectionType = ElementTreeSelectionType.Selected
            };

            TreeResultInfo<ITreeItem> tree = this.treeManager.GetTree(this.buildInfo, options);
            return new TreeHelper().BuildTree(tree.Tree).Tree;
        }

        private void ShowFindResult(IEnumerable<Location> locations)
        {
            using (this.cursorProvider?.GetWaitCursor())
            {
                DataTable table = CreateResultTable();
                foreach (Location location in locations)
                {
                    AddRow(table, location, true, string.Empty);
                }

                this.IsReplaceResult = false;
                this.Result = new FindReplaceResult(table.DefaultView, GetSummary(table.Rows.Count));
            }
        }

        private void ShowReplaceResult(IEnumerable<ReportPartReplaceResult> results)
        {
            using (this.cursorProvider?.GetWaitCursor())
            {
                DataTable table = CreateResultTable();
                foreach (ReportPartReplaceResult replaceResult in results)
                {
                    bool success = replaceResult.ReplaceResult == ReplaceResult.Success;
                    AddRow(table, replaceResult.Location, success, GetMessage(replaceResult.ReplaceResult));
                }

                this.IsReplaceResult = true;
                this.Result = new FindReplaceResult(table.DefaultView, GetSummary(table.Rows.Count));
            }
        }

        private static DataTable CreateResultTable()
        {
            var table = new DataTable { Locale = CultureInfo.CurrentCulture };
            table.Columns.Add(LocationColumnName, typeof(Location));
            table.Columns.Add(SheetColumnName, typeof(string));
            table.Columns.Add(CellColumnName, typeof(string));
            table.Columns.Add(SuccessColumnName, typeof(bool));
            table.Columns.Add(MessageColumnName, typeof(string));
            return table;
        }

        private static void AddRow(DataTable table, Location location, bool success, string message)
        {
            string sheetName = location?.GetSheetInfo()?.SheetName ?? string.Empty;
            string cell = location == null ? string.Empty : location.GetCellAddress().ToString();
            table.Rows.Add(location, sheetName, cell, success, message);
        }

        private static string GetMessage(ReplaceResult replaceResult)
        {
            switch (replaceResult)
            {
                case ReplaceResult.Success:
                    return string.Empty;
                case ReplaceResult.ReplaceExistingTypeCollisionFailure:
                    return Common.Strings.ReplaceFailedMultipleElementsOfSameTypeNotAllowed;
                case ReplaceResult.NotFound:
                    return Common.Strings.FindReplaceElementNotFound;
                default:
                    return replaceResult.ToString();
            }
        }

        private static string GetSummary(int count)
        {
            return count.ToString(CultureInfo.CurrentCulture);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
