/*
 * Backs a planning task pane in Excel by copying a planning model's instances, accounts, levels,
 * versions, sheet list and assumption list into searchable trees and bindable lists, and by
 * copying the active sheet's context into selected items and visibility flags. A caller attaches a
 * model, which fills everything and subscribes to the model's change events; each event is acted
 * on only when its view info equals the one given at construction. User choices go back out
 * through the sheet controller (sheet, assumption, instance, and the commands on the version,
 * level and account trees), and cube axis changes go out through the cube sheet helper.
 * LoadSheetContext pulls the controller's current context back in. A suppression flag lets model
 * refreshes reselect a sheet without asking the controller to reload it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.Planning.ExcelAddIn.Properties;
using PlanningModel = ElvaVio.OfficeConnect.Planning.Sheets.PlanningModel;

using Account = ElvaVio.Planning.Client.Account;
using Instance = ElvaVio.Common.Instance;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	public class APTreeViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised only when the bound selection changes to a different object, and carries the
		/// previous and new tab; a selection that is not a TabItem is recorded as null.
		/// </summary>
		public event EventHandler<TabControlSelectionChangedEventArgs> SelectedTabChanged;

		public ReadOnlyObservableCollection<string> SheetList { get; }

		public bool HasSheets
		{
			get
			{
				// Recomputed on each read; UpdateSheets raises the change notification for it
				// after refilling the list.
				return SheetList.Any();
			}
		}

		public ReadOnlyObservableCollection<string> AssumptionList { get; }

		public bool HasAssumptions
		{
			get
			{
				return AssumptionList.Any();
			}
		}

		public ObservableCollection<DimensionListInfo> AvailableDimensions { get; } = new ObservableCollection<DimensionListInfo>();

		public ObservableCollection<DimensionListInfo> HorizontalDimensions { get; } = new ObservableCollection<DimensionListInfo>();

		public ObservableCollection<DimensionListInfo> VerticalDimensions { get; } = new ObservableCollection<DimensionListInfo>();

		public ObservableCollection<CubeDimensionTreeViewModel> CubeDimensionTrees { get; } = new ObservableCollection<CubeDimensionTreeViewModel>();

		public InstanceTreeViewModel<Instance> InstancesViewModel
		{
			get
			{
				return instancesViewModel;
			}
			private set
			{
				// Replaced with a new view model each time the instance list is initialized;
				// bindings learn of it through the notification.
				instancesViewModel = value;
				OnPropertyChanged();
			}
		}

		public object SelectedTabItem
		{
			set
			{
				if (value != selectedTabItem)
				{
					var previousTabItem = selectedTabItem;
					// Any value that is not a TabItem is stored as null.
					selectedTabItem = value as TabItem;
					SelectedTabChanged?.Invoke(this, new TabControlSelectionChangedEventArgs(previousTabItem, selectedTabItem));
				}
			}
		}

		/// <summary>
		/// Compares the selected tab's header text with the localized information tab header, and a
		/// header that is not a string counts as not selected. No notification is raised for this
		/// property when the tab changes.
		/// </summary>
		public bool InformationTabIsSelected => (selectedTabItem?.Header as string) == Strings.InformationTabHeaderText;

		public ObservableCollection<EmbeddedSearchTreeViewModel> SheetTrees { get; }

		public EmbeddedSearchTreeViewModel LevelTree { get; }

		public EmbeddedSearchTreeViewModel VersionTree { get; }

		public EmbeddedSearchTreeViewModel AccountTree { get; }

		public Instance Instance
		{
			get
			{
				return instance;
			}

			set
			{
				instance = value;
				OnPropertyChanged();
				// InstanceCode is derived from Instance, so bindings are told that it changed as
				// well.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstanceCode)));
				// A null instance is stored and announced but is not passed to the sheet
				// controller.
				if (value != null)
				{
					planningSheetController.SetInstance(value);
				}
			}
		}

		public string InstanceCode => Instance?.GetInstanceCode();

		public string VersionName
		{
			get
			{
				return versionName;
			}

			private set
			{
				versionName = value;
				OnPropertyChanged();
			}
		}

		public string LevelName
		{
			get
			{
				return levelName;
			}

			private set
			{
				levelName = value;
				OnPropertyChanged();
			}
		}

		public string AccountName
		{
			get
			{
				return accountName;
			}

			private set
			{
				accountName = value;
				OnPropertyChanged();
			}
		}

		public string CurrencyDescription
		{
			get
			{
				return currencyDescription;
			}

			private set
			{
				currencyDescription = value;
				OnPropertyChanged();
			}
		}

		public string CellFormula
		{
			get
			{
				return cellFormula;
			}

			set
			{
				// Null is stored as an empty string, so bindings never see null.
				cellFormula = value ?? string.Empty;
				OnPropertyChanged();
			}
		}

		public bool ShowLevelsInformation
		{
			get
			{
				return showLevelsInformation;
			}

			private set
			{
				// The notification fires only on a real change, so repeated LoadSheetContext calls
				// with the same state do not refresh the view; the same holds for the other two
				// flags.
				if (showLevelsInformation != value)
				{
					showLevelsInformation = value;
					OnPropertyChanged();
				}
			}
		}

		public bool ShowAccountsInformation
		{
			get
			{
				return showAccountsInformation;
			}

			private set
			{
				if (showAccountsInformation != value)
				{
					showAccountsInformation = value;
					OnPropertyChanged();
				}
			}
		}

		public string SelectedAssumption
		{
			get
			{
				return selectedAssumption;
			}
			set
			{
				// The value "-1" and null or empty values skip the controller but are still
				// stored. Any other value asks the controller to switch, with a reload requested
				// unless SetSelectedSheet is suppressing. When the controller reports success, the
				// sheet selection is dropped, which keeps the two selections mutually exclusive.
				if (value != "-1" && !string.IsNullOrEmpty(value) && planningSheetController.AssumptionSelectionChanged(value, !sheetReloadSupression.IsSuppressed))
				{
					selectedSheet = null;
					OnPropertyChanged(nameof(SelectedSheet));
				}

				// Stored even when the controller declined, so the property holds the last value
				// that was bound.
				selectedAssumption = value;
				OnPropertyChanged();
			}
		}

		public string SelectedSheet
		{
			get
			{
				return selectedSheet;
			}
			set
			{
				// Mirrors SelectedAssumption: a successful switch to a sheet clears the assumption
				// selection.
				if (value != "-1" && !string.IsNullOrEmpty(value) && planningSheetController.ChangeSheetSelection(value, !sheetReloadSupression.IsSuppressed))
				{
					selectedAssumption = null;
					OnPropertyChanged(nameof(SelectedAssumption));
				}

				selectedSheet = value;
				OnPropertyChanged();
			}
		}

		public bool ShowCubeSheetInfo
		{
			get
			{
				return showCubeSheetInfo;
			}
			private set
			{
				if (showCubeSheetInfo != value)
				{
					showCubeSheetInfo = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Writable backing lists. The public SheetList and AssumptionList wrap them read-only, so
		/// only this class changes their contents.
		/// </summary>
		private readonly ObservableCollection<string> sheetList = new ObservableCollection<string>();

		private readonly ObservableCollection<string> assumptionList = new ObservableCollection<string>();

		/// <summary>
		/// Active while SetSelectedSheet reselects after a model refresh; during that time the
		/// selection setters pass false for reloading to the controller.
		/// </summary>
		private readonly Suppression sheetReloadSupression = new Suppression();

		private string selectedAssumption;
		private string selectedSheet;
		private string versionName;
		private string levelName;
		private string accountName;
		private string currencyDescription;
		private string cellFormula;
		private bool showLevelsInformation;
		private bool showAccountsInformation;
		private bool showCubeSheetInfo;
		private Instance instance;

		private PlanningModel planningModel;
		private InstanceTreeViewModel<Instance> instancesViewModel;
		private TabItem selectedTabItem;
		public APTreeViewModel(IPlanningSheetController sheetController, ICubeSheetHelper cubeSheetController, PlanningViewInfo windowInstance)
		{
			// Both controllers are required. The view info is stored and later compared with the
			// view info of each model event.
			planningSheetController = sheetController ?? throw new ArgumentNullException(nameof(sheetController));
			this.cubeSheetController = cubeSheetController ?? throw new ArgumentNullException(nameof(cubeSheetController));

			// Each tree carries a command built on the same sheet controller, so choosing a
			// version, level or account item is handled there.
			VersionTree = new EmbeddedSearchTreeViewModel(Strings.TaskPaneVersionsDropdownText, new SetVersionCommand(sheetController));
			LevelTree = new EmbeddedSearchTreeViewModel(Strings.TaskPaneLevelsDropdownText, new SetLevelCommand(sheetController));
			AccountTree = new EmbeddedSearchTreeViewModel(Strings.TaskPaneAccountsDropdownText, new SetAccountCommand(sheetController));

			// Groups the three trees in the order version, level, account for a single bound list.
			SheetTrees = new ObservableCollection<EmbeddedSearchTreeViewModel>
						{
							VersionTree,
							LevelTree,
							AccountTree
						};
			SheetList = new ReadOnlyObservableCollection<string>(sheetList);
			AssumptionList = new ReadOnlyObservableCollection<string>(assumptionList);

			// Switching the active sheet only resets the cached selections; see
			// SheetControllerActiveSheetChanged.
			sheetController.ActiveSheetChanged += SheetControllerActiveSheetChanged;
			viewInstance = windowInstance;
		}

		public void AttachPlanningModel(PlanningModel model)
		{
			if (model is null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			// The subscription is added before any previous model is detached, and
			// DetachPlanningModel removes one. On a re-attach the count goes from 1 to 2 and back
			// to 1, and on a first attach from 0 to 1, so one handler stays attached.
			CubeDimensionTrees.CollectionChanged += CubeDimensionTrees_CollectionChanged;

			if (planningModel != null)
			{
				DetachPlanningModel();
			}

			planningModel = model;
			// Data is loaded first and the change events are subscribed afterwards; later changes
			// arrive only through the handlers below.
			LoadModelData(model);
			model.LevelsChanged += PlanningModelLevelsChangedHandler;
			model.AccountsChanged += PlanningModelAccountsChangedHandler;
			model.VersionsChanged += PlanningModelVersionsChangedHandler;
			model.SheetsChanged += PlanningModelSheetsChangedHandler;
			model.AssumptionsChanged += PlanningModelAssumptionsChangedHandler;
			model.InstancesChanged += Model_InstancesChanged;
		}

		public void DetachPlanningModel()
		{
			// The cube tree subscription is removed even when no model is attached.
			CubeDimensionTrees.CollectionChanged -= CubeDimensionTrees_CollectionChanged;
			if (planningModel == null)
			{
				return;
			}

			planningModel.LevelsChanged -= PlanningModelLevelsChangedHandler;
			planningModel.AccountsChanged -= PlanningModelAccountsChangedHandler;
			planningModel.VersionsChanged -= PlanningModelVersionsChangedHandler;
			planningModel.SheetsChanged -= PlanningModelSheetsChangedHandler;
			planningModel.AssumptionsChanged -= PlanningModelAssumptionsChangedHandler;
			planningModel.InstancesChanged -= Model_InstancesChanged;
			planningModel = null;
		}

		public void LoadSheetContext()
		{
			// The context supplies the active sheet's level, version, account, currency, instance,
			// sheet type and view mode, and the display fields below are refreshed from it.
			var sheetContext = planningSheetController.Context;

			LevelName = sheetContext.Level;
			if (!string.IsNullOrEmpty(sheetContext.LevelId))
			{
				// The level tree is searched by id, including the uncategorized form handled in
				// FindLevelTreeItemById; a miss passes null to SelectItem.
				var currentLevel = FindLevelTreeItemById(sheetContext.LevelId, LevelTree.Items);
				LevelTree.SelectItem(currentLevel);
			}
			else
			{
				LevelTree.ClearAllSelections();
			}

			VersionName = sheetContext.Version?.Name;
			// Versions are matched by name and accounts by id. When the context has no version
			// name or account id, the previous selection in that tree is left as it is.
			if (!string.IsNullOrEmpty(sheetContext.Version?.Name))
			{
				VersionTree?.FindAndSelectTreeItem(sheetContext.Version.Name);
			}

			AccountName = sheetContext.AccountName;
			if (!string.IsNullOrEmpty(sheetContext.AccountId))
			{
				AccountTree.FindAndSelectTreeItem(new SearchAccountIdCommand(sheetContext.AccountId));
			}

			CurrencyDescription = sheetContext.CurrencyDescription;

			// Setting Instance also forwards a non-null instance to the sheet controller.
			Instance = sheetContext.Instance;

			if (sheetContext.Instance != null && InstancesViewModel != null)
			{
				InstancesViewModel.SetSelectedItem(sheetContext.Instance.Id);
			}

			// Manual input sheets clear both selections and assumption sheets set the assumption.
			// Every other type, cube sheets included, sets the sheet name.
			switch (sheetContext.SheetType)
			{
				case APSheetType.ManualInput:
					SelectedAssumption = null;
					SelectedSheet = null;
					break;

				case APSheetType.Assumption:
					SelectedAssumption = sheetContext.SheetName;
					break;

				default:
					SelectedSheet = sheetContext.SheetName;
					break;
			}

			// Cube dimension trees and axis lists are kept only while a cube sheet is active.
			if (sheetContext.SheetType != APSheetType.Cube)
			{
				ClearCubeDimensions();
			}

			ShowCubeSheetInfo = sheetContext.SheetType == APSheetType.Cube;
			// For example, a non-cube sheet in Accounts view shows the account tree and hides the
			// level tree. Amounts or Variance view shows levels and hides accounts, and a cube
			// sheet hides both.
			AccountTree.IsVisible = ShowAccountsInformation = sheetContext.SheetType != APSheetType.Cube && sheetContext.ViewMode == ViewMode.Accounts;
			LevelTree.IsVisible = ShowLevelsInformation = sheetContext.SheetType != APSheetType.Cube && (sheetContext.ViewMode == ViewMode.Amounts || sheetContext.ViewMode == ViewMode.Variance);
			if (InstancesViewModel != null)
			{
				// The instance dropdown is enabled only while the context has no sheet id.
				InstancesViewModel.IsEnabled = !sheetContext.SheetId.HasValue;
			}
		}

		public void Clear()
		{
			// Empties the trees and lists but keeps the attached model and its subscriptions; the
			// cached names and selection fields are not reset.
			LevelTree.Clear();
			VersionTree.Clear();
			AccountTree.Clear();
			sheetList.Clear();
			assumptionList.Clear();
			AvailableDimensions.Clear();
			HorizontalDimensions.Clear();
			VerticalDimensions.Clear();

			ClearCubeDimensions();
		}

		public void ClearCubeDimensions()
		{
			// Clearing CubeDimensionTrees raises CollectionChanged, which re-announces
			// ShowCubeSheetInfo while a model is attached.
			CubeDimensionTrees?.Clear();
			AvailableDimensions.Clear();
			HorizontalDimensions.Clear();
			VerticalDimensions.Clear();
		}

		public void SetSelectedCubeDimensions(IDictionary<string, string> selectedDimensionValues)
		{
			if (selectedDimensionValues == null)
			{
				throw new ArgumentNullException(nameof(selectedDimensionValues));
			}

			// Keys are parsed as invariant-culture integers to match dimension ids; a key that is
			// not an integer makes Convert.ToInt32 throw a FormatException.
			SetSelectedCubeDimensions(selectedDimensionValues?.ToDictionary(d => Convert.ToInt32(d.Key, CultureInfo.InvariantCulture), d => d.Value));
		}

		public void CreateCubeDimensionsTrees(CubeDimension cubeDimension, ICommand cubeDimensionCommand)
		{
			if (cubeDimension is null)
			{
				throw new ArgumentNullException(nameof(cubeDimension));
			}

			if (cubeDimensionCommand is null)
			{
				throw new ArgumentNullException(nameof(cubeDimensionCommand));
			}

			CubeDimensionTreeViewModel cubeDimensionTree;
			// The bitmap is disposed as soon as the tree view model's constructor returns, so that
			// view model has to take what it needs from the bitmap during construction.
			using (var bitmap = cubeDimension.IsAttribute ? Resources.dim_attribute : Resources.dimension)
			{
				cubeDimensionTree = new CubeDimensionTreeViewModel(cubeDimension, bitmap, cubeDimensionCommand);
			}
			
			// Each top-level dimension value becomes a root item, with its whole subtree built
			// recursively.
			foreach (var child in cubeDimension.CubeDimensionValues.Select(v => PopulateDimensionValueChildren(v, null)))
			{
				cubeDimensionTree.AddRootItem(child);
			}

			CubeDimensionTrees.Add(cubeDimensionTree);
		}

		/// <summary>
		/// This method and the cube methods below forward to the cube sheet helper unchanged; the
		/// pane's axis lists are not updated here.
		/// </summary>
		public void PivotCubeSheetAxes()
		{
			cubeSheetController.PivotAxes();
		}

		public void ResetCubeSheetToDefaultState()
		{
			cubeSheetController.ResetToDefaultState();
		}

		public bool CanModifyCubeViewState()
		{
			return cubeSheetController.CanModifyCubeSheetState();
		}

		public void MoveVerticalCubeDimensionUp(string dimensionName)
		{
			cubeSheetController.MoveVerticalDimensions(dimensionName, MoveDirection.Up);
		}

		public void MoveVerticalCubeDimensionDown(string dimensionName)
		{
			cubeSheetController.MoveVerticalDimensions(dimensionName, MoveDirection.Down);
		}

		public void RemoveVerticalCubeDimension(string dimensionName)
		{
			cubeSheetController.RemoveVerticalDimension(dimensionName);
		}

		public void AddVerticalCubeDimension(string dimensionName)
		{
			cubeSheetController.AddVerticalDimension(dimensionName);
		}

		public void SetHorizontalCubeDimension(string dimensionName)
		{
			cubeSheetController.SetHorizontalDimension(dimensionName);
		}

		public bool ActiveCubeSheetContainsChanges()
		{
			return cubeSheetController.ContainsSheetChanges;
		}

		private void LoadModelData(PlanningModel model)
		{
			// First initialize the Instances view model and set the current instance
			InitializeInstancesViewModel(model.Instances, model.CurrentInstance);

			// Then create the ACCOUNT tree items.
			CreateAccountsTree(model.Accounts);

			// Create the LEVEL tree items
			CreateLevelsTree(model.LevelsTree, model.RootLevel?.Id);

			// Create the VERSION tree items
			CreateVersionsTree(model.VersionsTree, model.DefaultVersion?.Name);

			// Assumptions are loaded before regular sheets. Each call replaces its list and raises
			// the matching Has property.
			UpdateSheets(model, SheetRequestType.Assumption);
			UpdateSheets(model, SheetRequestType.Asap);

			// Set last, after the instance view model exists, so the controller receives the
			// model's current instance.
			Instance = model.CurrentInstance;
		}

		private void SetSelectedCubeDimensions(IDictionary<int, string> selectedDimensionValues)
		{
			foreach (var tree in CubeDimensionTrees)
			{
				// Trees whose dimension id has no entry keep their current selection; an entry
				// with a null or empty value clears it.
				if (selectedDimensionValues.TryGetValue(tree.Dimension.Id, out var selectedDimensionValue))
				{
					if (selectedDimensionValue.IsNullOrEmpty())
					{
						tree.ClearSelectedItem();
						continue;
					}

					tree.FindAndSelectTreeItem(new SearchDimensionIdCommand(selectedDimensionValue));
				}
			}
		}

		private void InitializeInstancesViewModel(IEnumerable<Instance> instances, Instance currentInstance)
		{
			// With no instances, any previous view model is kept unchanged.
			if(instances.IsNullOrEmpty())
			{
				return;
			}
			InstancesViewModel = new InstanceTreeViewModel<Instance>(instances, currentInstance, null)
			{
				IsEnabled = HasMoreThanOneInstance(instances)
			};

			// Selection changes in the dropdown are routed to OnInstanceDropdownAfterSelect with
			// the selected instance.
			InstancesViewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(InstanceTreeViewModel<Instance>.SelectedItem))
				{
					OnInstanceDropdownAfterSelect(InstancesViewModel.SelectedInstance);
				}
			};
		}

		/// <summary>
		/// We traverse the list of Instances recursively. If we come across an instance having children or,
		/// if we come across a second instance, we leave the recursion and return True. If after the
		/// recursion is done we have found less than 2 Instances, we return False.
		/// </summary>
		private static bool HasMoreThanOneInstance(IEnumerable<Instance> instances, int count = 0)
		{
			// For a single instance A with no children, count becomes 1, the child recursion finds
			// nothing, and the result is false. For the list [A, B], count reaches 2 at B. For A
			// with one child C, the recursion starts at 1 and reaches 2 at C.
			foreach (var instance in instances)
			{
				if (++count > 1)
				{
					return true;
				}
				if (HasMoreThanOneInstance(instance.Children, count))
				{
					return true;
				}
			}
			return false;
		}

		private void OnInstanceDropdownAfterSelect(Instance selectedInstance)
		{
			// Picking the instance the model already treats as current does nothing. Any other
			// choice, including null, goes through the Instance setter.
			if (selectedInstance != null && selectedInstance.Equals(planningModel.CurrentInstance))
			{
				return;
			}

			Instance = selectedInstance;
		}

		private void CreateAccountsTree(IEnumerable<Account> accounts)
		{
			// The tree is emptied first, so a null or empty account list leaves it empty.
			AccountTree.Clear();

			if (accounts.IsNullOrEmpty())
			{
				return;
			}

			foreach (var account in accounts)
			{
				var currentAccount = CreateAccountTreeItem(account, null);
				AccountTree.AddRootItem(currentAccount);
			}
		}

		private void CreateLevelsTree(IEnumerable<Planning.Client.Level> levels, string rootLevelId)
		{
			LevelTree.Clear();

			if (levels.IsNullOrEmpty())
			{
				return;
			}

			TreeItem rootLevelItem = null;
			// Only top-level levels are compared with the root id, so a nested level is not chosen
			// as the default selection.
			var onlyOneRootLevel = !string.IsNullOrEmpty(rootLevelId);

			foreach (var level in levels)
			{
				var currentLevel = CreateLevelTreeItem(level, null);
				if (onlyOneRootLevel && level.Id == rootLevelId)
				{
					rootLevelItem = currentLevel;
				}
				LevelTree.AddRootItem(currentLevel);
			}
			// The root level is selected only when nothing is selected after the rebuild.
			if (LevelTree.SelectedItem == null && rootLevelItem != null)
			{
				LevelTree.SelectItem(rootLevelItem);
			}
		}

		private void UpdateSheets(PlanningModel model, SheetRequestType sheetType)
		{
			// Asap maps to the sheet list and the model's SheetList; any other request type maps
			// to the assumption lists.
			var sheets = sheetType == SheetRequestType.Asap ? model.SheetList : model.AssumptionList;
			var sheetListCollection = sheetType == SheetRequestType.Asap ? sheetList : assumptionList;

			// Cleared before the null check, so a null list from the model empties the bound list.
			// The Has notification is raised only when a list was supplied.
			sheetListCollection.Clear();
			if (sheets == null)
			{
				return;
			}

			foreach (var sheet in sheets)
			{
				sheetListCollection.Add(sheet);
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sheetType == SheetRequestType.Asap ? nameof(HasSheets) : nameof(HasAssumptions)));
		}

		private void CreateVersionsTree(IEnumerable<Version> versions, string defaultVersion)
		{
			VersionTree.Clear();

			if (versions.IsNullOrEmpty())
			{
				return;
			}

			foreach (var version in versions)
			{
				VersionTree.AddRootItem(CreateVersionTreeItem(version, null));
			}

			// The default version is found by name and selected only when the rebuilt tree has no
			// selection.
			if (VersionTree.SelectedItem == null && !string.IsNullOrEmpty(defaultVersion))
			{
				VersionTree.FindAndSelectTreeItem(defaultVersion);
			}
		}

		private static TreeItem CreateLevelTreeItem(Planning.Client.Level level, TreeItem parent)
		{
			var displayName = level.DisplayName ?? level.Name;
			var node = parent == null ? new TreeItem(displayName, level) : new TreeItem(displayName, level, parent);

			// Children are walked through Levels whenever HasChildren is set or Levels is not
			// empty.
			if (level.HasChildren || level.Levels.Any())
			{
				foreach (var child in level.Levels)
				{
					node.Children.Add(CreateLevelTreeItem(child, node));
				}
			}

			return node;
		}

		private static TreeItem PopulateDimensionValueChildren(CubeDimensionValue dimensionValue, TreeItem parent)
		{
			var newItem = parent != null ? new TreeItem(dimensionValue.Name, dimensionValue, parent) : new TreeItem(dimensionValue.Name, dimensionValue);
			foreach (var child in dimensionValue.CubeDimensionValues.Select(v => PopulateDimensionValueChildren(v, newItem)))
			{
				newItem.Children.Add(child);
			}

			return newItem;
		}

		private void CubeDimensionTrees_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change to the cube trees re-announces ShowCubeSheetInfo; the property value
			// itself is set only in LoadSheetContext.
			OnPropertyChanged(nameof(ShowCubeSheetInfo));
		}

		private static TreeItem CreateVersionTreeItem(Version version, TreeItem parent)
		{
			var item = parent == null ? new TreeItem(version.Name, version) : new TreeItem(version.Name, version, parent);
			// Header versions stay in the tree but cannot be selected.
			item.IsSelectable = version.VersionType != VersionType.Header;
			foreach (var child in version.Versions)
			{
				item.Children.Add(CreateVersionTreeItem(child, item));
			}

			return item;
		}

		private static TreeItem CreateAccountTreeItem(Account account, TreeItem parent)
		{
			var item = parent == null ? new TreeItem(account.Name, account) : new TreeItem(account.Name, account, parent);
			foreach (var child in account.Accounts)
			{
				item.Children.Add(CreateAccountTreeItem(child, item));
			}

			return item;
		}

		private void PlanningModelAssumptionsChangedHandler(object sender, EventArgs e)
		{
			// Events are ignored when they carry another view's info, when the sender is not a
			// PlanningModel, or when the arguments are of another type. The same guard opens the
			// other model handlers.
			if (!(sender is PlanningModel model) || !(e is PlanningModelEventArgs eventArgs) || !viewInstance.Equals(eventArgs.ViewInfo))
			{
				return;
			}
			UpdateSheets(model, SheetRequestType.Assumption);
			// The sheet named by the event's context is reselected only if it is in the refreshed
			// list; otherwise the selection is cleared.
			SetSelectedSheet(SheetRequestType.Assumption, eventArgs.SheetContext.SheetName);
		}

		private void PlanningModelSheetsChangedHandler(object sender, EventArgs e)
		{
			if (!(sender is PlanningModel model) || !(e is PlanningModelEventArgs eventArgs) || !viewInstance.Equals(eventArgs.ViewInfo))
			{
				return;
			}
			UpdateSheets(model, SheetRequestType.Asap);
			SetSelectedSheet(SheetRequestType.Asap, eventArgs.SheetContext.SheetName);
		}

		private void SetSelectedSheet(SheetRequestType sheetType, string sheetName)
		{
			try
			{
				// While suppressed, the selection setters still call the controller but pass false
				// for reloading. The finally block resumes even after the early return or an
				// exception.
				sheetReloadSupression.Suppress();

				if (sheetType == SheetRequestType.Asap)
				{
					// Matched with string.Equals, so the case must agree exactly.
					SelectedSheet = SheetList.Any(s => s.Equals(sheetName)) ? sheetName : null;
					return;
				}

				SelectedAssumption = AssumptionList.Any(s => s.Equals(sheetName)) ? sheetName : null;
			}
			finally
			{
				sheetReloadSupression.Resume();
			}
		}

		private void PlanningModelVersionsChangedHandler(object sender, EventArgs e)
		{
			if (!(sender is PlanningModel model) || !(e is PlanningModelEventArgs eventArgs) || !viewInstance.Equals(eventArgs.ViewInfo))
			{
				return;
			}
			// Rebuilt from the model, which empties the tree and then reapplies the default
			// version.
			CreateVersionsTree(model.VersionsTree, model.DefaultVersion?.Name);
		}

		private void PlanningModelAccountsChangedHandler(object sender, EventArgs e)
		{
			if (!(sender is PlanningModel model) || !(e is PlanningModelEventArgs eventArgs) || !viewInstance.Equals(eventArgs.ViewInfo))
			{
				return;
			}
			// Rebuilt from the model, so the previous account selection is lost until
			// LoadSheetContext selects one again.
			CreateAccountsTree(model.Accounts);
		}

		private void PlanningModelLevelsChangedHandler(object sender, EventArgs e)
		{
			if (!(sender is PlanningModel model) || !(e is PlanningModelEventArgs eventArgs) || !viewInstance.Equals(eventArgs.ViewInfo))
			{
				return;
			}
			// Rebuilt from the model, with the root level selected by default.
			CreateLevelsTree(model.LevelsTree, model.RootLevel?.Id);
		}

		private void Model_InstancesChanged(object sender, PlanningModelEventArgs e)
		{
			if (!(sender is PlanningModel model) || !viewInstance.Equals(e.ViewInfo))
			{
				return;
			}

			// This event's arguments are typed, so only the sender and view info are checked. The
			// instance view model is rebuilt and the current instance applied again.
			InitializeInstancesViewModel(model.Instances, model.CurrentInstance);
			Instance = model.CurrentInstance;
		}

		private void SheetControllerActiveSheetChanged(object sender, EventArgs e)
		{
			// Only the backing fields are reset. No notification is raised and the controller is
			// not called, so bindings keep showing the old selection until the next notification.
			selectedSheet = null;
			selectedAssumption = null;
		}

		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			// CallerMemberName fills in the calling property's name. When there are no subscribers
			// or the name is missing, nothing is raised.
			if (PropertyChanged == null || string.IsNullOrEmpty(propertyName))
			{
				return;
			}

			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private static TreeItem FindLevelTreeItemById(string id, IEnumerable<TreeItem> items)
		{
			if (items.IsNullOrEmpty())
			{
				return null;
			}

			foreach (var item in items)
			{
				var currentLevel = item.Value as ElvaVio.Planning.Client.Level;
				// Uncategorized levels match the id with its first character removed; for example,
				// an id "u7" matches an uncategorized level whose Id is "7". The id must be
				// non-empty here, which LoadSheetContext checks before calling.
				var uncategorizedId = id.Remove(0, 1);
				if (currentLevel != null &&
						currentLevel.Id.Equals(id, StringComparison.InvariantCulture))
				{
					return item;
				}

				if (currentLevel.IsUncategorized && currentLevel.Id.Equals(uncategorizedId, StringComparison.InvariantCulture))
				{
					return item;
				}

				// The search is depth first: an item's subtree is searched before its next
				// sibling.
				var foundItem = FindLevelTreeItemById(id, item.Children);
				if (foundItem != null)
				{
					return foundItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Handles sheet, assumption and instance changes and the tree commands, and supplies the
		/// active sheet context.
		/// </summary>
		private readonly IPlanningSheetController planningSheetController;
		/// <summary>
		/// Receives the forwarded cube axis operations.
		/// </summary>
		private readonly ICubeSheetHelper cubeSheetController;
		/// <summary>
		/// Compared with each model event's ViewInfo, so only events for this view are handled.
		/// </summary>
		private readonly PlanningViewInfo viewInstance;
	}
}
