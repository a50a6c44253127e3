/*
 * Builds the add-in's single ribbon tab and its four context-menu extensions as a tree of control
 * objects, and wires them to a RibbonViewModel and a ContextMenuViewModel through delegates. The
 * constructor builds the whole tree once. Most labels and enabled, visible and pressed states are
 * lambdas that are read each time the host queries them, so they follow the view models' current
 * state. Long-running commands go through ExecuteAsync, and failures reach
 * UnhandledExceptionHandler. Outside callers use the Invalidate methods, which pass the same id
 * constants used to build the controls, to have chosen controls re-queried.
 */
namespace CrossfireDesigner.Ribbon
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.Common.Office.CustomUi;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows;

    using CrossfireDesigner.Properties;

    /// <summary>The class for the ribbon view definition.</summary>
    [ComVisible(true)]
    public sealed class RibbonView : GeneratedCustomUIManager, ISpreadsheetRibbonClient, IRibbonClient
    {
        /// <summary>
        /// Id of the only ribbon tab, built in the constructor. That one tab holds every group in
        /// the order listed there. Like every id constant below, the value is a plain string handed
        /// to a control constructor. Renaming the C# name changes nothing the host sees; changing
        /// the string changes the control's id for every place that uses the constant.
        /// </summary>
        private const string OfficeConnectRibbonTabId = "BriterelAnalyticsTab";

        /// <summary>
        /// Group and button ids are constants because most control ids are written twice: once
        /// where the control is created in a group getter, and again in an Invalidate method that
        /// asks for that control to be re-queried. Sharing one constant keeps the two ids
        /// identical. A literal typed into only one place would leave the Invalidate call pointing
        /// at an id that no control carries.
        /// </summary>
        private const string ConnectionControlGroupId = "ConnectionGroup";

        /// <summary>
        /// Id of the log-on/log-off button in the connection group. Its label and screen tip are
        /// lambdas that are read again on each query. Its image is a plain value chosen from the
        /// log-on state when the group is built, so only the label and screen tip follow later
        /// log-on changes.
        /// </summary>
        private const string UserLoginButtonId = "UserLoginButton";

        /// <summary>
        /// Id of the large Update Elements button. InvalidateUpdateElementsButton passes this id so
        /// the button's CanUpdateElements-based enabled state is read again after the ribbon state
        /// changes.
        /// </summary>
        private const string UpdateElementsButtonId = "UpdateElementsButton";

        /// <summary>
        /// Id of the refresh split button container. The container has no IsEnabled delegate of its
        /// own. Its main button and its drop-down menu each carry one, based on
        /// CanRefreshActiveSheet and CanRefreshWorkbook respectively, so either half can be
        /// disabled while the other stays usable.
        /// </summary>
        private const string RefreshSplitButtonId = "RefreshSplit";

        /// <summary>
        /// Id of the main half of the refresh split button, which refreshes the active sheet. Both
        /// InvalidateSelectedSheetsRefreshButtons and InvalidateAllRefreshButtons include this id.
        /// </summary>
        private const string RefreshButtonId = "RefreshDataBriterelSplitButton";

        /// <summary>
        /// Id of the refresh drop-down menu. The menu is enabled from CanRefreshWorkbook, and only
        /// InvalidateAllRefreshButtons re-queries it.
        /// </summary>
        private const string RefreshMenuId = "RefreshMenu";

        /// <summary>
        /// Id of the menu entry that refreshes only the selected range.
        /// InvalidateSelectionRefreshButton targets just this id, so a selection change re-queries
        /// this one entry and leaves the others alone.
        /// </summary>
        private const string RefreshCurrentSelectionButtonId = "RefreshSelectionBriterelToolbarButton";

        private const string RefreshSelectedSheetsButtonId = "RefreshDataSheetBriterelToolbarButton";

        /// <summary>
        /// Id of the refresh entry that calls RefreshActiveWorkbook. It uses the same
        /// CanRefreshWorkbook flag as its parent menu. Whenever the menu is enabled, this entry is
        /// enabled too.
        /// </summary>
        private const string RefreshAllSheetsButtonId = "RefreshDataBriterelToolbarButton";

        /// <summary>
        /// Id of the book group. The group holds the document properties button and the user
        /// settings button.
        /// </summary>
        private const string WorkbookControlGroupId = "WorkbookGroup";

        private const string DocumentPropertiesButtonId = "DocumentPropertiesButton";

        private const string UserSettingsButtonId = "UserSettingsButton";

        /// <summary>
        /// Id of the design group. Its icon is given as a string rather than a resource image, and
        /// the group holds the label, label suppression, selection properties and clear data
        /// buttons.
        /// </summary>
        private const string DesignControlGroupId = "DesignGroup";

        private const string LabelsButtonId = "LabelDefinitionBriterelToolbarButton";

        private const string LabelSuppressionButtonId = "LabelSuppressionBriterelToolbarButton";

        private const string SelectionPropertiesButtonId = "RowColumnCellPropertiesBriterelButton";

        private const string ClearDataButtonId = "ResetDataWithDefault";

        /// <summary>
        /// Id of the show group. The group holds three check boxes for task pane content and two
        /// toggle buttons for sheet display modes.
        /// </summary>
        private const string ShowControlGroupId = "ShowGroup";

        /// <summary>
        /// The three check box ids each have their own Invalidate method, so callers can re-query
        /// one check box's pressed state without touching the others.
        /// </summary>
        private const string TaskPaneCheckboxId = "ShowTaskPane";

        private const string FiltersCheckboxId = "ShowFilterTab";

        private const string ReviewCheckboxId = "ShowReviewPane";

        /// <summary>
        /// Id of the zero-and-blank suppression toggle. It has no Invalidate method here, so its
        /// pressed state is read again only when the host re-queries it for some other reason, such
        /// as InvalidateAllControls.
        /// </summary>
        private const string HideZerosAndBlanksButtonId = "SuppressionModeBriterelButton";

        private const string AdaptiveCellsButtonId = "CrossTracksBriterelButton";

        /// <summary>
        /// Used both as the explore group's id and, in the cell context menu, as the Tag of the
        /// cell explorer item. Changing the value changes both.
        /// </summary>
        private const string ExploreControlGroupId = "CellExplorer";

        private const string ExploreCellButtonId = "CellExplorerButton";

        /// <summary>
        /// Id of the drill-down split button in the explore group. Its main button and the first
        /// entry of its menu both call Expand with the Ribbon origin.
        /// </summary>
        private const string ExpandSplitButtonId = "ExpandSplitButton";

        /// <summary>
        /// Id of the drop-down menu inside the drill-down split button. The menu carries key tip
        /// "YX" and holds the expand, expand all, leaf-level, to-level and modify-expansion
        /// entries.
        /// </summary>
        private const string ExpandMenuId = "ExpanMenu";

        private const string ExpandButtonId = "ExpandButton";

        private const string ExpandMenuButtonId = "ExpandMenuButton";

        private const string ExpandAllButtonId = "ExpandAllButton";

        private const string ExpandToLeafLevelButtonId = "ExpandToLeafLevelButton";

        private const string ExpandToLevelButtonId = "ExpandToLevelButton";

        /// <summary>
        /// Id of the modify-expansion entry in the ribbon's expand menu. The row and column context
        /// menus have their own ids for the same command.
        /// </summary>
        private const string ModifyExpansionButtonId = "ModifyExpansionButton";

        private const string CollapseButtonId = "CollapseButton";

        private const string KeepOnlyButtonId = "KeepOnlyButton";

        private const string RemoveOnlyButtonId = "RemoveOnlyButton";

        private const string ShowDetailButtonId = "ShowDetailButton";

        private const string ViewByButtonId = "ViewByButton";

        /// <summary>
        /// Id of the set-values group. The group is shown only while the ribbon view model reports
        /// set-values support.
        /// </summary>
        private const string SetValuesControlGroupId = "SetValuesGroup";

        private const string SetValuesButtonId = "SetValuesButton";

        private const string SetValuesSubmitButtonId = "SetValuesSubmitButton";

        /// <summary>
        /// The filters group uses the string value "ParameterGroup" and its button uses
        /// "ParameterButton". The host sees these strings, not the constant names.
        /// </summary>
        private const string FiltersControlGroupId = "ParameterGroup";

        private const string WorksheetFiltersButtonId = "ParameterButton";

        /// <summary>
        /// Id of the repeating reports button. InvalidateRepeatingReportsButton re-queries it after
        /// CanCreateRepeatingReports may have changed.
        /// </summary>
        private const string RepeatingReportsButtonId = "RepeatingReportsButton";

        // Report Groups ribbon group
        private const string ReportGroupsControlGroupId = "ReportGroupsGroup";
        
        /// <summary>
        /// Id of the update groups button. It shares the CanUpdateGroups flag with the manage
        /// groups button, and InvalidateReportGroupButtons re-queries the two together.
        /// </summary>
        private const string UpdateGroupsButtonId = "UpdateGroupsButton";
        
        private const string CreateGroupsButtonId = "CreateGroupsButton";
        
        private const string ManageGroupsButtonId = "ManageGroupsButton";

        // Elements ribbon group
        private const string ElementsControlGroupId = "ElementsGroup";
        
        /// <summary>
        /// Id of the apply split button. It is visible only when report groups are supported, and a
        /// plain apply button with AppyToSelectionButtonId takes its place otherwise.
        /// </summary>
        private const string ApplySplitButtonId = "ApplySplitButton";

        /// <summary>
        /// Id of the main half of the apply split button. It applies elements to the selection in
        /// the same way as the plain apply button.
        /// </summary>
        private const string ApplySplitButtonApplyButtonId = "ApplySplitButtonApplyButton";

        /// <summary>
        /// Id of the plain apply button, shown only when report groups are not supported.
        /// InvalidateApplyButton includes it together with the split button ids, because one of the
        /// two forms is always the visible one.
        /// </summary>
        private const string AppyToSelectionButtonId = "ApplyButton";
        
        private const string ApplyMenuId = "ApplyMenu";
        
        /// <summary>
        /// Id of the apply-and-expand entry in the apply menu. The constant has no Id suffix but is
        /// used like the other ids, including in InvalidateApplyButton.
        /// </summary>
        private const string ApplyAndExpandButton = "ApplyAndExpandButton";
        
        private const string ApplyChildrenGroupButtonId = "ApplyChildrenGroupButton";
        
        private const string ApplySelectionGroupButtonId = "ApplySelectionGroupButton";

        /// <summary>
        /// Id of the find split button. Its main button opens find mode, and its menu offers both
        /// find and replace.
        /// </summary>
        private const string FindSplitButtonId = "FindSplitButton";

        private const string FindButtonId = "FindButton";

        private const string FindSubButtonId = "FindMenuButton";

        private const string ReplaceButtonId = "ReplaceMenuButton";

        /// <summary>
        /// Ids of the ribbon cut, copy and paste buttons. Of these three, only paste has its own
        /// Invalidate method, InvalidatePasteButton.
        /// </summary>
        private const string CutButtonId = "CutButton";

        private const string CopyButtonId = "CopyButton";

        private const string PasteButtonId = "PasteButton";

        /// <summary>
        /// Id of the large copy report button in the elements group. InvalidateCopyReportButton
        /// targets it; the sheet-tab context menu has a separate copy report entry with its own id.
        /// </summary>
        private const string CopyReportButtonId = "CopyReportButton";

        /// <summary>
        /// Id of the help group. The group is created with only an id and holds a single help menu.
        /// </summary>
        private const string HelpControlGroupId = "helpGroup";

        private const string HelpMenuButtonId = "HelpMenu";

        private const string OnlineHelpButtonId = "HelpButton";

        private const string LicenseTermsButtonId = "LicenseTermsButton";

        private const string CheckForUpdateButtonId = "UpdateButton";

        private const string AboutButtonId = "AboutButton";

        /// <summary>
        /// Id of the built-in menu that the sheet-tab extension attaches to. Unlike the button ids,
        /// the context menu ids name menus that already exist in the host, so their values cannot
        /// be chosen freely.
        /// </summary>
        private const string WorkbookContextMenuId = "ContextMenuWorkbookPly";

        private const string CopyReportCommandId = "CopyReportCommand";

        /// <summary>
        /// Passed both to the sheet-tab copy report button and to its separator as their last
        /// argument, so both refer to the same existing sheet-tab item.
        /// </summary>
        private const string SheetInsertPageId = "SheetInsertPage";

        private const string CopyReportSepratorId = "CopyReportSeprator";

        /// <summary>
        /// Id of the existing row context menu that ReportingRowContextMenu extends with the
        /// reporting submenu and a trailing separator.
        /// </summary>
        private const string RowContextMenuId = "ContextMenuRow";

        /// <summary>
        /// Id of the reporting submenu added to the row context menu. The column and cell menus use
        /// their own submenu ids, but with the same caption.
        /// </summary>
        private const string ReportingRowMenuId = "reportingContextMenuRow";
        
        private const string CreateReportGroupRowContextButtonId = "createReportGroupRow";

        private const string ClearDesignElementsRowContextButtonId = "clearDesignElementsRow";

        private const string CutRowButtonId = "cutRow";

        private const string CopyRowButtonId = "copyRow";

        private const string PasteRowButtonId = "pasteRow";

        private const string ExpandRowButtonId = "expandRow";

        private const string ExpandAllRowButtonId = "expandAllRow";

        private const string ExpandToLeafLevelRowButtonId = "expandToLeafLevelRow";

        private const string ExpandToLevelRowButtonId = "expandToLevelRow";

        private const string ModifyExpansionRowButtonId = "ModifyExpansionRow";

        private const string CollapseRowButtonId = "collapseRow";

        private const string KeepOnlyRowButtonId = "keepOnlyRow";

        private const string RemoveOnlyRowButtonId = "removeOnlyRow";

        /// <summary>
        /// Id of the existing column context menu that ReportingColumnContextMenu extends. Its item
        /// ids mirror the row menu's with a Column suffix, so the two menus never share a control
        /// id.
        /// </summary>
        private const string ColumnContextMenuId = "ContextMenuColumn";

        private const string ReportingColumnMenuId = "reportingContextMenuColumn";
        
        private const string CreateReportGroupColumnContextButtonId = "createReportGroupColumn";

        private const string ClearDesignElementsColumnContextButtonId = "clearDesignElementsColumn";
        
        private const string CutColumnButtonId = "cutColumn";

        private const string CopyColumnButtonId = "copyColumn";

        private const string PasteColumnButtonId = "pasteColumn";

        private const string ExpandColumnButtonId = "expandColumn";

        private const string ExpandAllColumnButtonId = "expandAllColumn";

        private const string ExpandToLeafLevelColumnButtonId = "ExpandToLeafLevelColumn";

        private const string ExpandToLevelColumnButtonId = "ExpandToLevelColumn";

        private const string ModifyExpansionColumnButtonId = "ModifyExpansionColumn";

        private const string CollapseColumnButtonId = "collapseColumn";

        private const string KeepOnlyColumnButtonId = "keepOnlyColumn";

        private const string RemoveOnlyColumnButtonId = "removeOnlyColumn";

        /// <summary>
        /// Id of the existing cell context menu that ReportingCellContextMenu extends. Its submenu
        /// holds detail, explore, view-by, clear and clipboard items, with no expansion commands.
        /// </summary>
        private const string CellContextMenuId = "ContextMenuCell";

        private const string ReportingCellMenuId = "reportingContextMenuCell";

        /// <summary>
        /// Id of the cell explorer entry in the cell context menu. The ribbon's explore button has
        /// its own id but calls the same ExploreSelection and uses the same visibility and enabled
        /// checks.
        /// </summary>
        private const string CellExporerContextMenuButtonId = "cellExplorer";

        private const string ShowDetailContextMenuButtonId = "showDetail";

        private const string ViewByContextMenuButtonId = "viewBy";

        private const string ClearDesignElementsCellContextButtonId = "clearDesignElementsCell";

        private const string CutCellButtonId = "cutCell";

        private const string CopyCellButtonId = "copyCell";

        private const string PasteCellButtonId = "pasteCell";

        /// <summary>
        /// Size strings given to controls. "large" is used for most group buttons, while "normal"
        /// is used for the refresh and find menus and the help menu.
        /// </summary>
        private const string LargeSizeValue = "large";

        private const string NormalSizeValue = "normal";

        /// <summary>
        /// Names used as images for cut, copy and paste. They are also the prefix of the context
        /// menu Tags: CutElementName + "Elements" gives "CutElements". The same "Cut" name is
        /// passed as the third argument of each reporting submenu and its trailing separator.
        /// </summary>
        private const string CutElementName = "Cut";

        private const string CopyElementName = "Copy";

        private const string PasteElementName = "Paste";

        /// <summary>
        /// String image names given to groups, menus and buttons in place of resource images.
        /// WatchWindowImageMso is shared by the show, explore and filters groups.
        /// </summary>
        private const string WatchWindowImageMso = "WatchWindow";
        private const string HelpImageMso = "Help";
        private const string ReplaceDialogMso = "ReplaceDialog";
        private const string FindDialogMso = "FindDialog";

        /// <summary>
        /// View model behind almost every ribbon and context menu delegate. It is set once in the
        /// constructor and never replaced, so every lambda built afterwards talks to the same
        /// instance.
        /// </summary>
        private readonly RibbonViewModel ribbonViewModel;

        /// <summary>
        /// View model used only by the context menus, for clearing design elements, element
        /// availability and the sheet-tab copy report entry.
        /// </summary>
        private readonly ContextMenuViewModel contextMenuViewModel;

        /// <summary>Initializes a new instance of the <see cref="RibbonView" /> class.</summary>
        /// <exception cref="NotSupportedException">This constructor is not supported.</exception>
        public RibbonView()
        {
            // Any instance created through this constructor fails with NotSupportedException. A
            // usable RibbonView must come from the two-argument constructor, which is the only one
            // that sets the view model fields.
            throw new NotSupportedException("This constructor is added because of COM visibility on this object. This constructor is not supported for constructor of this object.");
        }

        /// <summary>Initializes a new instance of the <see cref="RibbonView" /> class.</summary>
        /// <param name="ribbonViewModel">The view model of the ribbon.</param>
        /// <param name="contextMenuViewModel">The view model of the context menu.</param>
        public RibbonView(RibbonViewModel ribbonViewModel, ContextMenuViewModel contextMenuViewModel)
        {
            // The fields are set before the tab tree is built because building it already reads
            // them. The login button image reads LogOnViewModel at once, and method-group
            // conversions such as this.ribbonViewModel.PasteReportDefinition dereference the field
            // when the delegate is created. Doing this after the tree was built would hit null
            // fields.
            this.ribbonViewModel = Throw.IfNull(ribbonViewModel, nameof(ribbonViewModel));
            this.contextMenuViewModel = Throw.IfNull(contextMenuViewModel, nameof(contextMenuViewModel));

            // The tab, and every group inside it, is created exactly once here. The group
            // properties build fresh objects on each access, but this constructor is the only
            // place in the class that reads them, so the stored tree is the one the host sees.
            // Later changes reach the UI only through the delegates.
            this.RibbonTabs = new[]
                                  {
                                      new RibbonTab(OfficeConnectRibbonTabId, Resources.OfficeConnectRibbonTabLabel, "OC", "TabHelp")
                                          {
                                              // The array order is the order in which the groups
                                              // are placed in the tab. ExploreControlGroup is a
                                              // method call while the others are property reads,
                                              // but all of them are evaluated here once. The
                                              // set-values, report-groups and debug groups carry
                                              // IsVisible delegates and may be hidden at run time.
                                              Children =
                                                  new[]
                                                      {
                                                          this.ConnectionControlGroup, 
                                                          this.BookControlGroup, 
                                                          this.DesignControlGroup,
                                                          this.ShowControlGroup, 
                                                          this.ExploreControlGroup(),
                                                          this.SetValuesControlGroup,
                                                          this.FiltersControlGroup,
                                                          this.ReportGroupsControlGroup,
                                                          this.ElementsControlGroup,
                                                          this.HelpControlGroup, 
                                                          this.DebugControlGroup
                                                      }
                                          }
                                  };

            // The four context menu extensions are built once, like the tab: row and column
            // through methods, cell and sheet-tab through properties. Each reporting submenu is
            // hidden unless the user is logged in and the active worksheet is not a planning
            // sheet.
            this.ContextMenuItems = new[] { this.ReportingRowContextMenu(), this.ReportingColumnContextMenu(), this.ReportingCellContextMenu, this.ReportSheetContextMenu };
        }

        /// <summary>Gets the RibbonTabs.</summary>
        public override IEnumerable<RibbonTab> RibbonTabs { get; }

        /// <summary>Gets the ContextMenu.</summary>
        public override IEnumerable<ContextMenu> ContextMenuItems { get; }

        /// <summary>Gets the Commands.</summary>
        public override IEnumerable<CommandControl> Commands { get; }

        /// <summary>
        /// Builds the connection group: log-on button, update elements button, and a refresh split
        /// button whose menu offers selection, selected-sheets and whole-workbook refresh. The
        /// asynchronous commands go through ExecuteAsync, so their failures are handled in one
        /// place.
        /// </summary>
        private Group ConnectionControlGroup
        {
            // Each read builds a new group object. The constructor reads this property once, so
            // the result is built once per RibbonView.
            get
            {
                // The group is stored in a local variable and returned at the end rather than
                // returned directly. Either form gives callers the same object.
                var connectionControlGroup = new Group(ConnectionControlGroupId, Resources.ConnectionRibbonGroupLabel, Resources.Folder_32)
                                                 {
                                                     Children =
                                                         new GeneratedOfficeControl[]
                                                             {
                                                                 new Button(UserLoginButtonId)
                                                                     {
                                                                         // Evaluated once, while the group is being built.
                                                                         // With the user logged in at that moment, the Logout
                                                                         // image is used; otherwise the Login image. Unlike
                                                                         // GetLabel and GetScreenTip below, this value is not
                                                                         // re-read when the log-on state changes later.
                                                                         Image =
                                                                             this
                                                                             .ribbonViewModel
                                                                             .LogOnViewModel
                                                                             .IsLoggedIn ? Resources.Logout : Resources.Login, 
                                                                         GetLabel =
                                                                             () =>
                                                                             this
                                                                             .ribbonViewModel
                                                                             .LogOnViewModel
                                                                             .IsLoggedIn ? Resources.UserLoginLoggedInButtonLabel : Resources.UserLoginLoggedOutButtonLabel, 
                                                                         GetScreenTip =
                                                                             () =>
                                                                             this
                                                                             .ribbonViewModel
                                                                             .LogOnViewModel
                                                                             .IsLoggedIn ? Resources.UserLoginLoggedInButtonScreentip : Resources.UserLoginLoggedOutButtonScreentip, 
                                                                         OnAction = () => this.ribbonViewModel.LogOnViewModel.Execute(), 
                                                                         IsEnabled = () => this.ribbonViewModel.RibbonState?.CanLogOn ?? false, 
                                                                         Size = LargeSizeValue
                                                                     }, 
                                                                 new Button(
                                                                     UpdateElementsButtonId, 
                                                                     Resources.UpdateElementsButtonLabel, 
                                                                     null, 
                                                                     null, 
                                                                     Resources.UpdateElements)
                                                                     {
                                                                         OnAction = async () => await this.ExecuteAsync(() => this.ribbonViewModel.UpdateElements()).ConfigureAwait(true), 
                                                                         IsEnabled = () => this.ribbonViewModel.RibbonState?.CanUpdateElements ?? false, 
                                                                         Size = LargeSizeValue, 
                                                                         KeyTip = "U"
                                                                     }, 
                                                                 new SplitButton(RefreshSplitButtonId, LargeSizeValue)
                                                                     {
                                                                         Children =
                                                                             new GeneratedOfficeControl[]
                                                                                 {
                                                                                     new Button(
                                                                                         RefreshButtonId, 
                                                                                         Resources.RefreshButtonLabel, 
                                                                                         Resources.RefreshButtonScreenTip, 
                                                                                         Resources.RefreshButtonSuperTip, 
                                                                                         Resources.Refresh_32)
                                                                                         {
                                                                                             // The async lambda awaits ExecuteAsync with
                                                                                             // ConfigureAwait(true), so anything after the await
                                                                                             // resumes on the context that raised the click.
                                                                                             // Exceptions other than critical ones are caught
                                                                                             // inside ExecuteAsync, so only critical exceptions
                                                                                             // ever leave this lambda.
                                                                                             OnAction =
                                                                                                 async () =>
                                                                                                 await this.ExecuteAsync(
                                                                                                     () => this.ribbonViewModel.RefreshActiveSheet()).ConfigureAwait(true), 
                                                                                             IsEnabled =
                                                                                                 () =>
                                                                                                 this.ribbonViewModel.RibbonState?.CanRefreshActiveSheet
                                                                                                 ?? false
                                                                                         }, 
                                                                                     new Menu(
                                                                                         RefreshMenuId, 
                                                                                         Resources.RefreshMenuLabel, 
                                                                                         Resources.RefreshMenuScreenTip, 
                                                                                         Resources.RefreshmenuSuperTip, 
                                                                                         Resources.Refresh_32, 
                                                                                         NormalSizeValue)
                                                                                         {
                                                                                             IsEnabled =
                                                                                                 () =>
                                                                                                 this.ribbonViewModel.RibbonState?.CanRefreshWorkbook
                                                                                                 ?? false, 
                                                                                             Children =
                                                                                                 new GeneratedOfficeControl[]
                                                                                                     {
                                                                                                         new Button(
                                                                                                             RefreshCurrentSelectionButtonId, 
                                                                                                             Resources
                                                                                                                 .RefreshCurrentSelectionButtonLabel, 
                                                                                                             Resources
                                                                                                                 .RefreshCurrentSelectionButtonScreenTip, 
                                                                                                             Resources
                                                                                                                 .RefreshCurrentSelectionButtonSuperTip, 
                                                                                                             Resources
                                                                                                                 .RefreshSelection_32)
                                                                                                             {
                                                                                                                 // Refreshes only the selected range. It is enabled
                                                                                                                 // from CanRefreshSelectedRange, which the ribbon
                                                                                                                 // state keeps separately from the sheet-level and
                                                                                                                 // workbook-level flags used by its two siblings.
                                                                                                                 OnAction =
                                                                                                                     async () =>
                                                                                                                     await this
                                                                                                                         .ExecuteAsync(
                                                                                                                             () =>
                                                                                                                             this
                                                                                                                             .ribbonViewModel
                                                                                                                             .RefreshSelectedRange()).ConfigureAwait(true), 
                                                                                                                 IsEnabled = () => this.ribbonViewModel.RibbonState?.CanRefreshSelectedRange ?? false, 
                                                                                                                 KeyTip = "D"
                                                                                                             }, 
                                                                                                         new Button(
                                                                                                             RefreshSelectedSheetsButtonId, 
                                                                                                             Resources
                                                                                                                 .RefreshSelectedSheetsButtonLabel, 
                                                                                                             Resources
                                                                                                                 .RefreshSelectedSheetsButtonScreenTip, 
                                                                                                             Resources
                                                                                                                 .RefreshSelectedSheetsButtonSuperTip, 
                                                                                                             Resources
                                                                                                                 .Refresh_32)
                                                                                                             {
                                                                                                                 OnAction =
                                                                                                                     async () =>
                                                                                                                     await this
                                                                                                                         .ExecuteAsync(
                                                                                                                             () =>
                                                                                                                             this
                                                                                                                             .ribbonViewModel
                                                                                                                             .RefreshSelectedSheets()).ConfigureAwait(true), 
                                                                                                                 IsEnabled = () => this.ribbonViewModel.RibbonState?.CanRefreshSelectedSheets ?? false, 
                                                                                                                 KeyTip = "D"
                                                                                                             }, 
                                                                                                         new Button(
                                                                                                             RefreshAllSheetsButtonId, 
                                                                                                             Resources
                                                                                                                 .RefreshAllSheetsButtonLabel, 
                                                                                                             Resources
                                                                                                                 .RefreshAllSheetsButtonScreenTip, 
                                                                                                             Resources
                                                                                                                 .RefreshAllSheetsButtonSuperTip, 
                                                                                                             Resources
                                                                                                                 .Folio_Refresh_16)
                                                                                                             {
                                                                                                                 OnAction =
                                                                                                                     async () =>
                                                                                                                     await this
                                                                                                                         .ExecuteAsync(
                                                                                                                             () =>
                                                                                                                             this
                                                                                                                             .ribbonViewModel
                                                                                                                             .RefreshActiveWorkbook()).ConfigureAwait(true), 
                                                                                                                 IsEnabled = () => this.ribbonViewModel.RibbonState?.CanRefreshWorkbook ?? false, 
                                                                                                                 KeyTip = "D"
                                                                                                             }, 
                                                                                                     }
                                                                                         }
                                                                                 }
                                                                     }
                                                             }
                                                 };

                // Returns the group built above. Nothing else holds a reference to it apart from
                // the tab tree built in the constructor.
                return connectionControlGroup;
            }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new book group. It holds document properties,
        /// enabled only while the active reporting sheet can be edited, and user settings, which is
        /// always enabled.
        /// </summary>
        private Group BookControlGroup => new Group(WorkbookControlGroupId, Resources.BookRibbonGroupLabel, Resources.Folder_32)
                                              {
                                                  Children =
                                                      new[]
                                                          {
                                                              new Button(
                                                                  DocumentPropertiesButtonId, 
                                                                  Resources.DocumentPropertiesButtonLabel, 
                                                                  Resources.DocumentPropertiesButtonScreenTip, 
                                                                  Resources.DocumentPropertiesButtonSuperTip, 
                                                                  Resources.Folio_Properties_32)
                                                                  {
                                                                      // Opens the document properties. The button is
                                                                      // enabled only when RibbonState exists and reports
                                                                      // CanEditActiveReportingSheet. A null RibbonState
                                                                      // gives null, and ?? turns that into false, so the
                                                                      // button is disabled.
                                                                      OnAction = () => this.ribbonViewModel.ShowDocumentProperties(), 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanEditActiveReportingSheet
                                                                          ?? false, 
                                                                      Size = LargeSizeValue
                                                                  }, 
                                                              new Button(
                                                                  UserSettingsButtonId, 
                                                                  Resources.UserSettingsButtonLabel, 
                                                                  Resources.UserSettingsButtonScreenTip, 
                                                                  Resources.UserSettingsButtonSuperTip, 
                                                                  Resources.User_Settings_32)
                                                                  {
                                                                      IsEnabled = () => true, 
                                                                      Size = LargeSizeValue, 
                                                                      OnAction = () => this.ribbonViewModel.ShowUserSettings(this.ribbonViewModel.LogOnViewModel.IsLoggedIn)
                                                                  }
                                                          }
                                              };

        /// <summary>
        /// Expression-bodied design group whose icon is given as a string name rather than a
        /// resource. Each of its four buttons reads its own flag from the view model, so the
        /// buttons can be enabled independently.
        /// </summary>
        private Group DesignControlGroup => new Group(DesignControlGroupId, Resources.DesignRibbonGroupLabel, "CreateQueryInDesignView")
                                                {
                                                    Children =
                                                        new GeneratedOfficeControl[]
                                                            {
                                                                new Button(
                                                                    LabelsButtonId, 
                                                                    Resources.LabelsButtonLabel, 
                                                                    Resources.LabelsButtonScreenTip, 
                                                                    Resources.LabelsButtonSuperTip, 
                                                                    Resources.Tag_32)
                                                                    {
                                                                        // A method group rather than a lambda:
                                                                        // ShowLabelDefinitions is bound to the
                                                                        // ribbonViewModel instance when this delegate is
                                                                        // created, which is why the field has to be set
                                                                        // before the groups are built.
                                                                        OnAction = this.ribbonViewModel.ShowLabelDefinitions, 
                                                                        IsEnabled =
                                                                            () =>
                                                                            this.ribbonViewModel.RibbonState?.CanApplyLabels
                                                                            ?? false, 
                                                                        ShowLabel = true, 
                                                                        Size = LargeSizeValue
                                                                    }, 
                                                                new Button(
                                                                    LabelSuppressionButtonId, 
                                                                    Resources.LabelSuppressionButtonLabel, 
                                                                    Resources.LabelSuppressionButtonScreenTip, 
                                                                    Resources.LabelSuppressionButtonSuperTip, 
                                                                    Resources.LabelSuppression)
                                                                    {
                                                                        OnAction = () => this.ribbonViewModel.ShowLabelSuppressions(), 
                                                                        IsVisible = () => this.ribbonViewModel.IsLabelSuppressionSupported(), 
                                                                        IsEnabled = () => this.ribbonViewModel.ShouldEnableLabelSuppressions(), 
                                                                        ShowLabel = true, 
                                                                        Size = LargeSizeValue
                                                                    }, 
                                                                new Button(
                                                                    SelectionPropertiesButtonId, 
                                                                    Resources.SelectionPropertiesButtonLabel, 
                                                                    Resources.SelectionPropertiesButtonScreenTip, 
                                                                    Resources.SelectionPropertiesButtonSuperTip, 
                                                                    Resources.RowColCellProperties_32)
                                                                    {
                                                                        OnAction = () => this.ribbonViewModel.ShowSelectionProperties(), 
                                                                        IsEnabled =
                                                                            () =>
                                                                            this.ribbonViewModel.RibbonState?.CanApplySelectionProperties
                                                                            ?? false, 
                                                                        Size = LargeSizeValue
                                                                    }, 
                                                                new Button(
                                                                    ClearDataButtonId, 
                                                                    Resources.ClearDataButtonLabel, 
                                                                    Resources.ClearDataButtonScreenTip, 
                                                                    Resources.ClearDataButtonSuperTip, 
                                                                    Resources.ClearData_32)
                                                                    {
                                                                        OnAction = () => this.ribbonViewModel.ClearData(), 
                                                                        IsEnabled = () => this.ribbonViewModel.RibbonState?.CanClearData ?? false, 
                                                                        Size = LargeSizeValue
                                                                    }
                                                            }
                                                };

        /// <summary>
        /// Builds the show group. The three check boxes show and hide parts of the task pane; the
        /// two toggles switch zero-and-blank suppression and adaptive cells. Each pressed state is
        /// read back from the view model rather than stored here, so the check boxes reflect
        /// changes made anywhere else.
        /// </summary>
        private Group ShowControlGroup => new Group(ShowControlGroupId, Resources.ShowRibbonGroupLabel, WatchWindowImageMso)
                                              {
                                                  Children =
                                                      new GeneratedOfficeControl[]
                                                          {
                                                              new CheckBox(
                                                                  TaskPaneCheckboxId, 
                                                                  Resources.TaskPaneCheckboxLabel, 
                                                                  Resources.TaskPaneCheckboxScreenTip, 
                                                                  Resources.TaskPaneCheckboxSuperTip)
                                                                  {
                                                                      // The host passes the new pressed state as
                                                                      // isPressed, and the view model is told directly.
                                                                      // The check mark comes from
                                                                      // IsElementsTaskPaneVisible through IsPressed, not
                                                                      // from this call, so if the view model declines the
                                                                      // change the check box shows the real state on its
                                                                      // next query.
                                                                      OnAction = isPressed => this.ribbonViewModel.SetTaskPaneVisibility(isPressed), 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility
                                                                          ?? false, 
                                                                      IsPressed =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.IsElementsTaskPaneVisible ?? false
                                                                  }, 
                                                              new CheckBox(
                                                                  FiltersCheckboxId, 
                                                                  Resources.FiltersCheckboxLabel, 
                                                                  Resources.FiltersCheckboxScreenTip, 
                                                                  Resources.FiltersCheckboxSuperTip)
                                                                  {
                                                                      OnAction = isPressed => this.ribbonViewModel.TaskPaneViewModel.FiltersVisible = isPressed, 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility
                                                                          ?? false, 
                                                                      IsPressed =
                                                                          () =>
                                                                          this.ribbonViewModel.TaskPaneViewModel?.FiltersVisible
                                                                          ?? false
                                                                  }, 
                                                              new CheckBox(
                                                                  ReviewCheckboxId, 
                                                                  Resources.ReviewCheckboxLabel, 
                                                                  Resources.ReviewCheckboxScreenTip, 
                                                                  Resources.ReviewCheckboxSuperTip)
                                                                  {
                                                                      OnAction =
                                                                          isPressed =>
                                                                          this.ribbonViewModel.TaskPaneViewModel.SelectionDefinitionVisible =
                                                                              isPressed, 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanChangeTaskPaneVisibility
                                                                          ?? false, 
                                                                      IsPressed =
                                                                          () =>
                                                                          this.ribbonViewModel.TaskPaneViewModel
                                                                              ?.SelectionDefinitionVisible ?? false
                                                                  }, 
                                                              new ToggleButton(
                                                                  HideZerosAndBlanksButtonId, 
                                                                  Resources.HideZerosAndBlanksButtonLabel, 
                                                                  Resources.HideZerosAndBlanksButtonScreenTip, 
                                                                  Resources.HideZerosAndBlanksButtonSuperTip, 
                                                                  Resources.Zero_Suppress_32, 
                                                                  LargeSizeValue)
                                                                  {
                                                                      OnAction = async isPressed => await this.ExecuteAsync(() => this.ribbonViewModel.SetSuppressZerosAndBlanks(isPressed)).ConfigureAwait(true), 
                                                                      IsEnabled =
                                                                          () =>
                                                                          (this.ribbonViewModel.RibbonState
                                                                               ?.CanEditActiveReportingSheet ?? false)
                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                               ?? false), 
                                                                      IsPressed = () => this.ribbonViewModel.IsSuppressZerosAndBlanksPressed, 
                                                                      Size = LargeSizeValue
                                                                  }, 
                                                              new ToggleButton(
                                                                  AdaptiveCellsButtonId, 
                                                                  Resources.AdaptiveCellsButtonLabel, 
                                                                  Resources.AdaptiveCellsButtonScreenTip, 
                                                                  Resources.AdaptiveCellsButtonSuperTip, 
                                                                  Resources.Crosstracks_32, 
                                                                  LargeSizeValue)
                                                                  {
                                                                      OnAction = isPressed => this.ribbonViewModel.EnableAdaptiveCells(isPressed), 
                                                                      IsEnabled =
                                                                          () =>
                                                                          (this.ribbonViewModel.RibbonState?.CanEditReportingDocument
                                                                               ?? false)
                                                                          && (this.ribbonViewModel.RibbonState?.IsActiveWorksheetReporting
                                                                               ?? false), 
                                                                      IsPressed =
                                                                          () =>
                                                                          this.ribbonViewModel
                                                                              .IsAdaptiveCellsEnabledOnCurrentSheet(), 
                                                                      Size = LargeSizeValue
                                                                  }
                                                          }
                                              };

        /// <summary>
        /// Builds the explore group from separately named controls: a drill-down split button,
        /// collapse, keep only, remove only, explore cell, view by and show detail. It is a method
        /// rather than a property but, like the others, is called only from the constructor.
        /// </summary>
        private Group ExploreControlGroup()
        {
            // Drill-down split button. Its own IsEnabled uses the same two flags as every expand
            // command inside it: CanEditWorkbookStructure and IsReportingWorkbook. Both must be
            // true; for example, an editable workbook that is not a reporting workbook gives true
            // && false, so the button is disabled.
            var drillDownMenuButton = new SplitButton(ExpandSplitButtonId, LargeSizeValue)
                                          {
                                              IsEnabled =
                                                  () =>
                                                  (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                       ?? false)
                                                  && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false), 
                                              Children =
                                                  new GeneratedOfficeControl[]
                                                      {
                                                          new Button(ExpandButtonId, Resources.ExpandButtonLabel, Resources.ExpandButtonScreenTip, Resources.ExpandButtonSuperTip, Resources.Expand)
                                                              {
                                                                  // UserActionOrigin.Ribbon tells the view model that
                                                                  // the command came from the ribbon; the row and
                                                                  // column context menus pass their own origins to the
                                                                  // same methods.
                                                                  OnAction = () => this.ribbonViewModel.Expand(UserActionOrigin.Ribbon), 
                                                                  IsEnabled =
                                                                      () =>
                                                                      (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                                           ?? false)
                                                                      && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                                              }, 
                                                          new Menu(ExpandMenuId, Resources.ExpandButtonLabel)
                                                              {
                                                                  KeyTip = "YX", 
                                                                  Children =
                                                                      new GeneratedOfficeControl[]
                                                                          {
                                                                              new Button(
                                                                                  ExpandMenuButtonId, 
                                                                                  Resources.ExpandButtonLabel, 
                                                                                  Resources.ExpandButtonScreenTip, 
                                                                                  Resources.ExpandButtonSuperTip)
                                                                                  {
                                                                                      // Duplicates the split button's main action as the
                                                                                      // first menu entry, with the same Expand call and
                                                                                      // the same enabled rule.
                                                                                      OnAction =
                                                                                          () => this.ribbonViewModel.Expand(UserActionOrigin.Ribbon), 
                                                                                      IsEnabled =
                                                                                          () =>
                                                                                          (this.ribbonViewModel
                                                                                               .RibbonState?.CanEditWorkbookStructure
                                                                                           ?? false)
                                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                                               ?? false)
                                                                                  }, 
                                                                              new Button(
                                                                                  ExpandAllButtonId, 
                                                                                  Resources.ExpandAllButtonLabel, 
                                                                                  Resources.ExpandAllButtonScreenTip, 
                                                                                  Resources.ExpandAllButtonSuperTip)
                                                                                  {
                                                                                      OnAction =
                                                                                          () => this.ribbonViewModel.ExpandAll(UserActionOrigin.Ribbon), 
                                                                                      IsEnabled =
                                                                                          () =>
                                                                                          (this.ribbonViewModel
                                                                                               .RibbonState?.CanEditWorkbookStructure
                                                                                           ?? false)
                                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                                               ?? false)
                                                                                  }, 
                                                                              new Button(
                                                                                  ExpandToLeafLevelButtonId, 
                                                                                  Resources.ExpandToLeafLevelButtonLabel, 
                                                                                  Resources
                                                                                      .ExpandToLeafLevelButtonScreenTip, 
                                                                                  Resources.ExpandToLeafLevelButtonSuperTip)
                                                                                  {
                                                                                      OnAction =
                                                                                          () => this.ribbonViewModel.ExpandToLeafLevel(
                                                                                              UserActionOrigin.Ribbon), 
                                                                                      IsEnabled =
                                                                                          () =>
                                                                                          (this.ribbonViewModel
                                                                                               .RibbonState?.CanEditWorkbookStructure
                                                                                           ?? false)
                                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                                               ?? false)
                                                                                  }, 
                                                                              new Button(
                                                                                  ExpandToLevelButtonId, 
                                                                                  Resources.ExpandToLevelButtonLabel, 
                                                                                  Resources.ExpandToLevelButtonScreenTip, 
                                                                                  Resources.ExpandToLevelButtonSuperTip)
                                                                                  {
                                                                                      OnAction =
                                                                                          () => this.ribbonViewModel.ExpandToLevel(
                                                                                              UserActionOrigin.Ribbon), 
                                                                                      IsEnabled =
                                                                                          () =>
                                                                                          (this.ribbonViewModel
                                                                                               .RibbonState?.CanEditWorkbookStructure
                                                                                           ?? false)
                                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                                               ?? false)
                                                                                  }, 
                                                                              new Button(
                                                                                  ModifyExpansionButtonId, 
                                                                                  Resources.ModifyButtonLabel, 
                                                                                  Resources.ModifyButtonScreenTip, 
                                                                                  Resources.ModifyButtonSuperTip)
                                                                                  {
                                                                                      OnAction =
                                                                                          () => this.ribbonViewModel.ModifyExpansion(
                                                                                              UserActionOrigin.Ribbon), 
                                                                                      IsEnabled =
                                                                                          () =>
                                                                                          (this.ribbonViewModel
                                                                                               .RibbonState?.CanEditWorkbookStructure
                                                                                           ?? false)
                                                                                          && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook
                                                                                               ?? false)
                                                                                  }
                                                                          }
                                                              }
                                                      }
                                          };

            // Collapse is a standalone large button with key tip "YC". Unlike the context menu
            // version, its enabled rule checks only the two workbook flags and does not call
            // CanCollapse on the view model.
            var collapseButton = new Button(
                CollapseButtonId, 
                Resources.CollapseButtonLabel, 
                Resources.CollapseButtonScreenTip, 
                Resources.CollapseButtonSuperTip, 
                Resources.Collapse)
                                     {
                                         OnAction = () => this.ribbonViewModel.Collapse(UserActionOrigin.Ribbon), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false), 
                                         KeyTip = "YC", 
                                         Size = LargeSizeValue
                                     };

            // Keep Only on the ribbon checks only the workbook flags. The context menus also call
            // CanKeepOrRemoveOnly(true) before enabling the same command.
            var keepOnlyButton = new Button(
                KeepOnlyButtonId, 
                Resources.KeepOnlyButtonLabel, 
                Resources.KeepOnlyButtonScreenTip, 
                Resources.KeepOnlyButtonSuperTip, 
                Resources.KeepOnly32)
                                     {
                                         OnAction = () => this.ribbonViewModel.KeepOnly(UserActionOrigin.Ribbon), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false), 
                                         Size = LargeSizeValue, 
                                         KeyTip = "YY"
                                     };

            // Remove Only on the ribbon is the counterpart of Keep Only, with key tip "YZ". The
            // context menu version adds CanKeepOrRemoveOnly(false).
            var removeOnlyButton = new Button(
                RemoveOnlyButtonId, 
                Resources.RemoveOnlyButtonLabel, 
                Resources.RemoveOnlyButtonScreenTip, 
                Resources.RemoveOnlyButtonSuperTip, 
                Resources.RemoveOnly32)
                                       {
                                           OnAction = () => this.ribbonViewModel.RemoveOnly(UserActionOrigin.Ribbon), 
                                           IsEnabled =
                                               () =>
                                               (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                               && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false), 
                                           Size = LargeSizeValue, 
                                           KeyTip = "YZ"
                                       };

            // Visibility and enabled state come from two different sources:
            // IsCellExplorerSupported on the view model decides whether the button is shown, and
            // CanExploreSelection in the ribbon state decides whether it can be pressed.
            var exploreCellButton = new Button(
                ExploreCellButtonId, 
                Resources.ExploreCellButtonLabel, 
                Resources.ExploreCellButtonScreenTip, 
                Resources.ExploreCellButtonSuperTip, 
                Resources.CellExplorer_32)
                                        {
                                            OnAction = this.ribbonViewModel.ExploreSelection, 
                                            IsVisible = () => this.ribbonViewModel.IsCellExplorerSupported(), 
                                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanExploreSelection ?? false, 
                                            KeyTip = "E", 
                                            Size = LargeSizeValue
                                        };
            // View By opens a dialog and is enabled from CanPivotCoordinate.
            // InvalidateViewByButton re-queries it after that flag changes.
            var viewByButton = new Button(
                ViewByButtonId, 
                Resources.ViewByButtonLabel, 
                Resources.ViewByButtonScreenTip, 
                Resources.ViewByButtonSuperTip, 
                Resources.ViewBy_32)
                                   {
                                       OnAction = () => this.ribbonViewModel.ShowViewByDialog(), 
                                       IsEnabled = () => this.ribbonViewModel.RibbonState?.CanPivotCoordinate ?? false, 
                                       KeyTip = "VB", 
                                       Size = LargeSizeValue
                                   };

            // Show Details runs through ExecuteAsync. The ribbon button is enabled from
            // CanShowDetails, while the cell context menu item for the same command reads
            // IsShowDetailsEnabled, so the two can differ.
            var showDetailsButton = new Button(
                ShowDetailButtonId, 
                Resources.ShowDetailButtonLabel, 
                Resources.ShowDetailButtonScreenTip, 
                Resources.ShowDetailButtonSuperTip, 
                Resources.ShowDetails_32)
                                        {
                                            OnAction = async () => await this.ExecuteAsync(() => this.ribbonViewModel.ShowDetails()).ConfigureAwait(true), 
                                            IsVisible = () => this.ribbonViewModel.IsShowDetailSupported(), 
                                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanShowDetails ?? false, 
                                            KeyTip = "SD", 
                                            Size = LargeSizeValue
                                        };

            // The controls created above are put into the group in this order, which is the order
            // they appear in the explore group.
            var exploreControlGroup = new Group(ExploreControlGroupId, Resources.ExploreRibbonGroupLabel, WatchWindowImageMso)
                                          {
                                              Children = new GeneratedOfficeControl[]
                                                             {
                                                                 drillDownMenuButton,
                                                                 collapseButton,
                                                                 keepOnlyButton,
                                                                 removeOnlyButton,
                                                                 exploreCellButton,
                                                                 viewByButton,
                                                                 showDetailsButton
                                                             }
                                          };
            // Returns the new explore group to the constructor, which places it fifth in the tab.
            return exploreControlGroup;
        }

        /// <summary>
        /// Builds the set-values group: a toggle that switches set-values mode for the active sheet
        /// and a button that submits pending values.
        /// </summary>
        private Group SetValuesControlGroup
        {
            get
            {
                // The whole group is hidden when IsSetValuesSupported is false. The toggle checks
                // the same property again in its IsEnabled.
                var setValuesControlGroup = new Group(SetValuesControlGroupId, Resources.SetValuesRibbonGroupLabel, Resources.Edit)
                                                {
                                                    IsVisible = () => this.ribbonViewModel.IsSetValuesSupported,
                                                    Children = new GeneratedOfficeControl[]
                                                                   {
                                                                       new ToggleButton(
                                                                           SetValuesButtonId,
                                                                           Resources.SetValuesButtonLabel,
                                                                           Resources.SetValuesRibbonButtonScreenTip,
                                                                           Resources.SetValuesRibbonButtonSuperTip,
                                                                           Resources.Edit,
                                                                           LargeSizeValue
                                                                           )
                                                                           {
                                                                               // Enabled only when set-values is supported and
                                                                               // RibbonState reports CanSetValues. With RibbonState
                                                                               // null, the second operand becomes false through ??,
                                                                               // so the toggle is disabled. The pressed state is
                                                                               // read from IsSetValuesEnabledOnActiveSheet, so
                                                                               // switching sheets changes it without any click.
                                                                               IsEnabled = () => this.ribbonViewModel.IsSetValuesSupported && (this.ribbonViewModel.RibbonState?.CanSetValues ?? false),
                                                                               OnAction = async (bool enable) => await this.ExecuteAsync(() => this.ribbonViewModel.ToggleSetValues(enable)).ConfigureAwait(true),
                                                                               IsPressed = () => this.ribbonViewModel.RibbonState?.IsSetValuesEnabledOnActiveSheet ?? false,
                                                                               Size = LargeSizeValue
                                                                           },
                                                                       new Button(SetValuesSubmitButtonId, Resources.SetValuesSubmitButtonLabel, Resources.SetValuesSubmitButtonScreenTip, null, Resources.UploadCloud)
                                                                           {
                                                                               IsEnabled = () => this.ribbonViewModel.RibbonState?.ActiveSheetHasPendingChanges ?? false,
                                                                               OnAction = async () => await this.ExecuteAsync(() => this.ribbonViewModel.SetValues()).ConfigureAwait(true),
                                                                               Size = LargeSizeValue
                                                                           }
                                                                   }
                                                };

                // Returns the set-values group. The submit button inside it is enabled only while
                // ActiveSheetHasPendingChanges is true.
                return setValuesControlGroup;
            }
        }

        /// <summary>
        /// Builds the filters group with the worksheet filters and repeating reports buttons. Both
        /// OnAction handlers are method groups bound to ribbonViewModel when the group is built.
        /// </summary>
        private Group FiltersControlGroup
        {
            get
            {
                // The group's icon is the same string image name used by the show and explore
                // groups.
                var filtersControlGroup = new Group(FiltersControlGroupId, Resources.FiltersRibbonGroupLabel, WatchWindowImageMso)
                                              {
                                                  Children =
                                                      new[]
                                                          {
                                                              new Button(
                                                                  WorksheetFiltersButtonId, 
                                                                  Resources.WorksheetFiltersButtonLabel, 
                                                                  Resources.WorksheetFiltersButtonScreenTip, 
                                                                  Resources.WorksheetFiltersButtonSuperTip, 
                                                                  Resources.Parameters_32)
                                                                  {
                                                                      // Opens the sheet criteria dialog. It is enabled
                                                                      // only when RibbonState exists and reports
                                                                      // CanApplyToActiveSheet.
                                                                      OnAction = this.ribbonViewModel.ShowSheetCriteriaSelectionDialog, 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanApplyToActiveSheet
                                                                          ?? false, 
                                                                      Size = LargeSizeValue
                                                                  }, 
                                                              new Button(
                                                                  RepeatingReportsButtonId, 
                                                                  Resources.RepeatingReportsButtonLabel, 
                                                                  Resources.RepeatingReportsButtonScreenTip, 
                                                                  Resources.RepeatingReportsButtonSuperTip, 
                                                                  "CompareAndCombine")
                                                                  {
                                                                      OnAction = this.ribbonViewModel.ShowRepeatingReportsDialog, 
                                                                      IsEnabled =
                                                                          () =>
                                                                          this.ribbonViewModel.RibbonState?.CanCreateRepeatingReports
                                                                          ?? false, 
                                                                      Size = LargeSizeValue
                                                                  }
                                                          }
                                              };

                // Returns the filters group. Only the repeating reports button in it has an
                // Invalidate method.
                return filtersControlGroup;
            }
        }

        /// <summary>
        /// Builds the report groups group: create, manage and update.
        /// </summary>
        private Group ReportGroupsControlGroup
        {
            get
            {
                // Visibility is decided once for the whole group by AreReportGroupsSupported. The
                // buttons' own IsVisible lambdas always return true, so they never hide anything
                // by themselves.
                var groupsControlGroup = new Group(ReportGroupsControlGroupId, Resources.ReportGroupsRibbonGroupLabel,
                        Resources.Apply)
                {
                    IsVisible = () => this.ribbonViewModel.AreReportGroupsSupported(),
                    Children = new GeneratedOfficeControl[]
                    {
                        new Button(
                                CreateGroupsButtonId,
                                Resources.CreateGroupsButtonLabel,
                                Resources.CreateGroupsButtonScreenTip,
                                Resources.CreateGroupsButtonSuperTip,
                                Resources.CreateGroup)
                        {
                            // Create needs only CanEditWorkbookStructure, while manage and update
                            // both need CanUpdateGroups. This split is why
                            // InvalidateReportGroupButtons re-queries only the latter two.
                            OnAction = () => this.ribbonViewModel.CreateReportGroup(UserActionOrigin.Ribbon),
                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false,
                            IsVisible = () => true,
                            Size = LargeSizeValue,
                            KeyTip = "E"
                        },
                        new Button(
                                ManageGroupsButtonId,
                                Resources.ManageGroupsButtonLabel,
                                Resources.ManageGroupsButtonScreenTip,
                                Resources.ManageGroupsButtonSuperTip,
                                Resources.ManageGroups)
                        {
                            OnAction = () => this.ribbonViewModel.ShowManageGroupsDialog(),
                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanUpdateGroups ?? false,
                            IsVisible = () => true,
                            Size = LargeSizeValue,
                            KeyTip = "M"
                        },
                        new Button(
                                UpdateGroupsButtonId,
                                Resources.UpdateGroupsButtonLabel,
                                Resources.UpdateGroupsButtonScreenTip,
                                Resources.UpdateGroupsButtonSuperTip,
                                Resources.UpdateGroups)
                        {
                            OnAction = () => this.ribbonViewModel.UpdateGroups(UserActionOrigin.Ribbon),
                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanUpdateGroups ?? false,
                            IsVisible = () => true,
                            Size = LargeSizeValue,
                            KeyTip = "G"
                        },
                    }
                };

                // Returns the report groups group to the constructor.
                return groupsControlGroup;
            }
        }

        /// <summary>
        /// Builds the elements group: the apply controls in two forms, find/replace, cut/copy/paste
        /// of report definitions, and copy report. Which apply form is shown depends on
        /// AreReportGroupsSupported.
        /// </summary>
        private Group ElementsControlGroup
        {
            get
            {
                // The group's icon is the same Apply resource used by the apply buttons inside it.
                var elementsControlGroup = new Group(ElementsControlGroupId, Resources.ElementsRibbonGroupLabel, Resources.Apply) 
                {
                    Children = new GeneratedOfficeControl[]
                    {
                        new SplitButton(ApplySplitButtonId, LargeSizeValue)
                        {
                            // Shown only with report groups supported. It is enabled only when the
                            // user is logged in and the shared session's active task pane is not
                            // the filters pane. That task pane value is read from
                            // SharedSessionData.Instance, state shared outside this class, at each
                            // query.
                            IsVisible = () => this.ribbonViewModel.AreReportGroupsSupported(),
                            IsEnabled = () => this.ribbonViewModel.LogOnViewModel.IsLoggedIn && SharedSessionData.Instance.ActiveTaskPane != TaskPaneType.Filters,
                            Size = LargeSizeValue,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(
                                        ApplySplitButtonApplyButtonId,
                                        Resources.ApplyToSelectionButtonLabel,
                                        Resources.ApplyToSelectionButtonScreenTip,
                                        Resources.ApplyToSelectionButtonSuperTip,
                                        Resources.Apply)
                                {
                                    // The statement lambda runs two steps in order: apply, then
                                    // invalidate.
                                    OnAction = () => {
                                        // Applies the chosen elements to the selection. This call
                                        // is synchronous and does not go through ExecuteAsync.
                                        this.ribbonViewModel.ApplyToSelection();
                                        // Invalidates every control after the apply, since the
                                        // apply can change many ribbon state flags at once.
                                        // Without this step, buttons would keep showing states the
                                        // host had read before the apply.
                                        this.InvalidateAllControls();
                                    },
                                    IsEnabled = () => this.ribbonViewModel.RibbonState?.CanApplyElements ?? false,
                                    KeyTip = "A"
                                }, 
                                new Menu(ApplyMenuId, Resources.ApplyToSelectionButtonLabel, Resources.ApplyToSelectionButtonScreenTip, Resources.ApplyToSelectionButtonSuperTip)
                                {
                                    IsEnabled = () => this.ribbonViewModel.LogOnViewModel.IsLoggedIn,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button(
                                                ApplyAndExpandButton,
                                                Resources.ApplyAndExpandButtonLabel,
                                                Resources.ApplyAndExpandButtonScreenTip,
                                                Resources.ApplyAndExpandButtonSuperTip)
                                        {
                                            // Applies and expands in one step. It is enabled from
                                            // CanApplyElements, like the main apply button.
                                            OnAction = () => this.ribbonViewModel.ApplyAndExpand(),
                                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanApplyElements ?? false
                                        },
                                        new Button(
                                                ApplyChildrenGroupButtonId,
                                                Resources.ApplyChildrenGroupButtonLabel,
                                                Resources.ApplyChildrenGroupButtonScreenTip,
                                                Resources.ApplyChildrenGroupButtonSuperTip)
                                        {
                                            OnAction = () => this.ribbonViewModel.ApplyImmediateDescendantsAsGroup(),
                                            IsEnabled = () => this.ribbonViewModel.RibbonState.CanEditActiveReportingSheet,
                                        },
                                        new Button(
                                                ApplySelectionGroupButtonId,
                                                Resources.ApplySelectionGroupButtonLabel,
                                                Resources.ApplySelectionGroupButtonScreenTip,
                                                Resources.ApplySelectionGroupButtonSuperTip)
                                        {
                                            OnAction = () => this.ribbonViewModel.ApplySiblingsAsGroup(),
                                            IsEnabled = () => this.ribbonViewModel.RibbonState.CanEditActiveReportingSheet,
                                        },
                                    }
                                }
                            }
                        },
                        new Button(AppyToSelectionButtonId, Resources.ApplyToSelectionButtonLabel, null, null, Resources.Apply)
                        {
                            OnAction = () => {
                                // The plain apply button shown when report groups are not
                                // supported. It runs the same two steps as the split button's main
                                // half: apply, then invalidate all controls. Its IsVisible is the
                                // exact negation of the split button's, so exactly one of the two
                                // is visible.
                                this.ribbonViewModel.ApplyToSelection();
                                this.InvalidateAllControls();
                            },
                            IsVisible = () => !this.ribbonViewModel.AreReportGroupsSupported(),
                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanApplyElements ?? false,
                            Size = LargeSizeValue,
                            KeyTip = "A"
                        },
                        new SplitButton(FindSplitButtonId, LargeSizeValue)
                        {
                            Size = LargeSizeValue,
                            IsEnabled = () => this.ribbonViewModel.RibbonState?.AreElementsAvailable ?? false,
                            Children = new GeneratedOfficeControl[]
                            {
                                new Button(FindButtonId, Resources.FindButtonLabel, Resources.FindButtonScreenTip, null, FindDialogMso)
                                {
                                    // Find needs CanReadReportingDocument, and it must be off
                                    // while set-values mode is on. The second operand reads
                                    // RibbonState without ?., but && evaluates it only when the
                                    // first operand is true. That can only happen when RibbonState
                                    // is not null; with RibbonState null, the first operand is
                                    // null ?? false, which is false, and evaluation stops.
                                    OnAction = () => this.ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Find),
                                    IsEnabled = () =>
                                        (this.ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false) &&
                                        !this.ribbonViewModel.RibbonState.IsSetValuesEnabledOnActiveSheet
                                }, 
                                new Menu("FindMenu", Resources.FindButtonLabel, Resources.FindButtonScreenTip, null, FindDialogMso, NormalSizeValue)
                                {
                                    IsEnabled = () => this.ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false,
                                    Children = new GeneratedOfficeControl[]
                                    {
                                        new Button(FindSubButtonId, Resources.FindSubButtonLabel, Resources.FindButtonScreenTip, null, FindDialogMso)
                                        {
                                            // The menu's find entry repeats the main find button's
                                            // action and enabled rule. The replace entry beside it
                                            // needs CanEditReportingDocument instead, since
                                            // replacing changes the document.
                                            OnAction = () => this.ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Find),
                                            IsEnabled = () =>
                                                (this.ribbonViewModel.RibbonState?.CanReadReportingDocument ?? false) &&
                                                !this.ribbonViewModel.RibbonState.IsSetValuesEnabledOnActiveSheet,
                                            KeyTip = "F"
                                        }, 
                                        new Button(ReplaceButtonId, Resources.ReplaceButtonLabel, Resources.ReplaceButtonScreenTip, null, ReplaceDialogMso)
                                        {
                                            OnAction = () => this.ribbonViewModel.ShowFindReplaceDialog(FindReplaceViewMode.Replace),
                                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false,
                                            KeyTip = "F"
                                        }
                                    }
                                }
                            }
                        },
                        new Button(
                            CutButtonId,
                                Resources.CutButtonLabel,
                                Resources.CutButtonScreenTip,
                                null,
                                CutElementName)
                        {
                            OnAction = () => this.ribbonViewModel.CopyReportDefinition(true),
                            IsEnabled = () => (this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false) &&
                                              (this.ribbonViewModel.RibbonState?.IsActiveWorksheetReporting ?? false),
                            KeyTip = "X"
                        },
                        new Button(
                            CopyButtonId,
                                Resources.CopyButtonLabel,
                                Resources.CopyButtonScreenTip,
                                null,
                                CopyElementName)
                        {
                            OnAction = () => this.ribbonViewModel.CopyReportDefinition(false),
                            IsEnabled = () => (this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false) &&
                                              (this.ribbonViewModel.RibbonState?.IsActiveWorksheetReporting ?? false),
                            KeyTip = "C"
                        },
                        new Button(
                            PasteButtonId,
                                Resources.PasteButtonLabel,
                                Resources.PasteButtonScreenTip,
                                null,
                                PasteElementName)
                        {
                            OnAction = this.ribbonViewModel.PasteReportDefinition,
                            IsEnabled = this.ribbonViewModel.CanPasteReportDefinition,
                            KeyTip = "V"
                        },
                        new Button(
                                CopyReportButtonId, 
                                Resources.CopyReportLabel, 
                                Resources.CopyReportScreenTip, 
                                Resources.CopyReportSuperTip, 
                                CopyElementName)
                        {
                            OnAction = () => this.ribbonViewModel.ShowCopyMoveSheetDialog(), 
                            IsEnabled = () =>
                                        (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false) &&
                                        (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false),
                            KeyTip = "R", 
                            Size = LargeSizeValue
                        }
                    }
                };

                // Returns the elements group. Of its clipboard buttons only paste has an
                // Invalidate method, and its IsEnabled is the view model's
                // CanPasteReportDefinition method group rather than a lambda.
                return elementsControlGroup;
            }
        }

        private Group HelpControlGroup
        {
            get
            {
                // The help group is created with only its id and no label or image, and its only
                // child is the help menu.
                var helpControlGroup = new Group(HelpControlGroupId)
                                           {
                                               Children = new GeneratedOfficeControl[]
                                                              {
                                                                  new Menu(HelpMenuButtonId, Resources.HelpButtonLabel, null, Resources.HelpButtonSuperTip, HelpImageMso)
                                                                      {
                                                                          // The menu entries are grouped by separators: help
                                                                          // and license terms; document info and the two
                                                                          // logging entries; check for updates and about.
                                                                          Size = NormalSizeValue,
                                                                          Children = new GeneratedOfficeControl[]
                                                                                         {
                                                                                             new Button(
                                                                                                 OnlineHelpButtonId, 
                                                                                                 Resources.OnlineHelpButtonLabel, 
                                                                                                 null, 
                                                                                                 Resources.OnlineHelpButtonSuperTip, 
                                                                                                 HelpImageMso)
                                                                                                 {
                                                                                                     // Most entries here have no IsEnabled delegate.
                                                                                                     // DocumentInfo is the exception: it is enabled only
                                                                                                     // while the user is logged in.
                                                                                                     OnAction = () => this.ribbonViewModel.OpenOnlineHelp()
                                                                                                 }, 
                                                                                             new Button(
                                                                                                 LicenseTermsButtonId, 
                                                                                                 Resources.LicenseTermsButtonLabel,
                                                                                                 null,
                                                                                                 Resources.OnlineHelpButtonSuperTip)
                                                                                                 {
                                                                                                     OnAction = RibbonViewModel.OpenLicenseTerms
                                                                                                 }, 
                                                                                             new MenuSeparator("separator"),
                                                                                             new Button("DocumentInfo", Resources.DocumentInformationButtonLabel, null, null)
                                                                                             {
                                                                                                 OnAction = this.ribbonViewModel.ShowDocumentInfo,
                                                                                                 IsEnabled = () => this.ribbonViewModel.LogOnViewModel.IsLoggedIn
                                                                                             }, 
                                                                                             new Button(
                                                                                                 "ExportLogs",
                                                                                                 Resources.ExportLogsLabel,
                                                                                                 null,
                                                                                                 null)
                                                                                                 {
                                                                                                     OnAction = () =>
                                                                                                     {
                                                                                                         // WaitCursor and the exporter are disposed in
                                                                                                         // reverse order once the block ends, so the wait
                                                                                                         // cursor stays for both the export and the Explorer
                                                                                                         // call.
                                                                                                         using (new WaitCursor())
                                                                                                         using (var exporter = LogHelper.CreateLogExporter())
                                                                                                         {
                                                                                                             // The export must finish first, because the next
                                                                                                             // step opens the folder at exporter.OutputFilePath.
                                                                                                             exporter.Export();

                                                                                                             // OutputFilePath is read while the exporter is still
                                                                                                             // inside its using block, before it is disposed.
                                                                                                             var openExplorerAndSelectFileAction = new OpenExplorerAndSelectFileAction();
                                                                                                             openExplorerAndSelectFileAction.Execute(exporter.OutputFilePath);
                                                                                                         }
                                                                                                     }
                                                                                                 },
                                                                                             new Button(
                                                                                                 "ToggleVerboseLogging",
                                                                                                 Resources.EnableVerboseLoggingLabel,
                                                                                                 null,
                                                                                                 null)
                                                                                                 {
                                                                                                     OnAction = () =>
                                                                                                     {
                                                                                                         // The message is assigned in both branches so the
                                                                                                         // box at the end always has text.
                                                                                                         string message;
                                                                                                         // Toggles verbose logging based on the current
                                                                                                         // state. If Logger.IsVerbose is true, logging is
                                                                                                         // reinitialized without the "Verbose" argument and
                                                                                                         // the disabled message is chosen; if false, it is
                                                                                                         // reinitialized with it and the enabled message is
                                                                                                         // chosen.
                                                                                                         if (Logger.IsVerbose)
                                                                                                         {
                                                                                                             // Both branches pass the same name and numeric
                                                                                                             // argument; only the presence of the third argument
                                                                                                             // differs.
                                                                                                             LoggerInitializer.Initialize("Adaptive OfficeConnect", 1);
                                                                                                             message = Resources.VerboseLoggingDisabledMessage;
                                                                                                         }
                                                                                                         else
                                                                                                         {
                                                                                                             LoggerInitializer.Initialize("Adaptive OfficeConnect", 1, "Verbose");
                                                                                                             message = Resources.VerboseLoggingEnabledMessage;
                                                                                                         }

                                                                                                         // The message box is shown after reinitialization,
                                                                                                         // so the text matches the state that was just set.
                                                                                                         ApplicationMessageBox.Show(message);
                                                                                                     }
                                                                                                 },
                                                                                             new MenuSeparator("separator2"),
                                                                                             new Button(
                                                                                                 CheckForUpdateButtonId, 
                                                                                                 Resources.CheckForUpdateButtonLabel, 
                                                                                                 null, 
                                                                                                 Resources.CheckForUpdateButtonSuperTip)
                                                                                                 {
                                                                                                     OnAction = () => this.ribbonViewModel.CheckForUpdates()
                                                                                                 }, 
                                                                                             new Button(
                                                                                                 AboutButtonId, 
                                                                                                 Resources.AboutButtonLabel, 
                                                                                                 null, 
                                                                                                 Resources.AboutButtonSuperTip, 
                                                                                                 Resources.About_16)
                                                                                                 {
                                                                                                     OnAction = () => this.ribbonViewModel.ShowAbout()
                                                                                                 }, 
                                                                                         }
                                                                      }
                                                              }
                                           };

                // Returns the help group, the tenth in the tab, just before the debug group.
                return helpControlGroup;
            }
        }

        /// <summary>
        /// Builds the reporting submenu for the row context menu. Each expansion item combines the
        /// two workbook flags with a row-specific check from the view model, and each passes
        /// UserActionOrigin.RowContextMenu.
        /// </summary>
        private ContextMenu ReportingRowContextMenu()
        {
            // Tag values give each item a short label separate from its control id. The row and
            // column menus use the same Tag values for matching items.
            var expandButton = new Button(ExpandRowButtonId, Resources.ExpandContextButtonLabel)
                                   {
                                       Tag = "Expand", 
                                       OnAction = () => this.ribbonViewModel.Expand(UserActionOrigin.RowContextMenu), 
                                       IsEnabled =
                                           () =>
                                           (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                           && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                           && this.ribbonViewModel.CanExpand()
                                   };

            // Expand All uses the same enabled rule as Expand, including CanExpand(). In this
            // menu, whatever CanExpand allows enables all four expand items.
            var expandAllButton = new Button(ExpandAllRowButtonId, Resources.ExpandAllContextButtonLabel)
                                      {
                                          Tag = "ExpandAll", 
                                          OnAction = () => this.ribbonViewModel.ExpandAll(UserActionOrigin.RowContextMenu), 
                                          IsEnabled =
                                              () =>
                                              (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                              && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                              && this.ribbonViewModel.CanExpand()
                                      };

            // Expand to leaf level, with the same three-part enabled rule as the other expand
            // items.
            var expandToLeafLevelButton = new Button(
                ExpandToLeafLevelRowButtonId, 
                Resources.ExpandToLeafLevelContextButtonLabel)
                                              {
                                                  Tag = "ExpandToLeafLevel", 
                                                  OnAction =
                                                      () => this.ribbonViewModel.ExpandToLeafLevel(UserActionOrigin.RowContextMenu), 
                                                  IsEnabled =
                                                      () =>
                                                      (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                           ?? false)
                                                      && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                                      && this.ribbonViewModel.CanExpand()
                                              };

            // Expand to level, again gated by CanEditWorkbookStructure, IsReportingWorkbook and
            // CanExpand().
            var expandToLevelButton = new Button(ExpandToLevelRowButtonId, Resources.ExpandToLevelContextButtonLabel)
                                          {
                                              Tag = "ExpandToLevel", 
                                              OnAction = () => this.ribbonViewModel.ExpandToLevel(UserActionOrigin.RowContextMenu), 
                                              IsEnabled =
                                                  () =>
                                                  (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                       ?? false)
                                                  && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                                  && this.ribbonViewModel.CanExpand()
                                          };

            // Written with == true instead of ?? false. If RibbonState is null, null == true is
            // false and && stops before the unguarded IsReportingWorkbook read. CanModifyExpansion
            // is a separate check from CanExpand.
            var modifyExpansionButton = new Button(ModifyExpansionRowButtonId, Resources.ModifyExpansionContextButtonLabel)
                                          {
                                              Tag = "ModifyExpansion", 
                                              OnAction =
                                                  () => this.ribbonViewModel.ModifyExpansion(UserActionOrigin.RowContextMenu), 
                                              IsEnabled =
                                                  () =>
                                                  this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure == true &&
                                                      this.ribbonViewModel.RibbonState.IsReportingWorkbook && this.ribbonViewModel.CanModifyExpansion()
                                          };
            // Collapse adds CanCollapse(), so in this menu it can be disabled while the expand
            // items are enabled.
            var collapseButton = new Button(CollapseRowButtonId, Resources.CollapseContextButtonLabel)
                                     {
                                         Tag = "Collapse", 
                                         OnAction = () => this.ribbonViewModel.Collapse(UserActionOrigin.RowContextMenu), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                             && this.ribbonViewModel.CanCollapse()
                                     };

            // Separators need ids of their own. The row menu's names differ from the column
            // menu's, so no id is shared between the two menus.
            var menuSeparator1 = new MenuSeparator("rowMenuSeparator1");
            // Keep only passes true to CanKeepOrRemoveOnly; the remove only item below passes
            // false. A single view model check thus serves both commands.
            var keepOnlyButton = new Button(KeepOnlyRowButtonId, Resources.KeepOnlyContextMenuLabel)
                                     {
                                         Tag = "KeepOnly", 
                                         OnAction = () => this.ribbonViewModel.KeepOnly(UserActionOrigin.RowContextMenu), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                             && this.ribbonViewModel.CanKeepOrRemoveOnly(true)
                                     };
            // Remove only, enabled with CanKeepOrRemoveOnly(false) on top of the two workbook
            // flags.
            var removeOnlyButton = new Button(RemoveOnlyRowButtonId, Resources.RemoveOnlyContextMenuLabel)
                                       {
                                           Tag = "RemoveOnly", 
                                           OnAction = () => this.ribbonViewModel.RemoveOnly(UserActionOrigin.RowContextMenu), 
                                           IsEnabled =
                                               () =>
                                               (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                    ?? false)
                                               && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                               && this.ribbonViewModel.CanKeepOrRemoveOnly(false)
                                       };

            // Second separator, placed between the keep/remove items and the clearing and
            // clipboard items.
            var menuSeparator2 = new MenuSeparator("rowMenuSeparator2");
            // Clear design elements is handled entirely by the context menu view model. Both
            // delegates are method groups bound to contextMenuViewModel at build time.
            var clearDesignElementsButton = new Button(
                ClearDesignElementsRowContextButtonId, 
                Resources.ClearDesignElementsContextMenuButtonCaption)
                                                {
                                                    Tag = "ClearDesignElements", 
                                                    OnAction = this.contextMenuViewModel.ClearDesignElements, 
                                                    IsEnabled = this.contextMenuViewModel.CanClearDesignElements
                                                };

            // Cut and copy both call CopyReportDefinition: true here for cut, false for copy. The
            // Tag is CutElementName + "Elements", which gives "CutElements".
            var cutButton = new Button(CutRowButtonId, Resources.CutContextMenuLabel, null, null, CutElementName)
                                {
                                    Tag = CutElementName + "Elements", 
                                    OnAction = () => this.ribbonViewModel.CopyReportDefinition(true), 
                                    IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                };
            var copyButton = new Button(CopyRowButtonId, Resources.CopyContextMenuLabel, null, null, CopyElementName)
                                 {
                                     Tag = CopyElementName + "Elements", 
                                     OnAction = () => this.ribbonViewModel.CopyReportDefinition(false), 
                                     IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                 };
            // Paste uses the same PasteReportDefinition and CanPasteReportDefinition as the ribbon
            // paste button, so clipboard state is decided in one place for both.
            var pasteButton = new Button(PasteRowButtonId, Resources.PasteContextMenuLabel, null, null, PasteElementName)
                                  {
                                      Tag = PasteElementName + "Elements", 
                                      OnAction = this.ribbonViewModel.PasteReportDefinition, 
                                      IsEnabled = this.ribbonViewModel.CanPasteReportDefinition
                                  };

            // Third separator, placed before the create report group item.
            var menuSeparator3 = new MenuSeparator("rowMenuSeparator3");
            // IsVisible here is the AreReportGroupsSupported method group rather than a lambda. It
            // still calls the method on every query, and the item stays hidden when report groups
            // are not supported.
            var rowCreateReportGroupButton = new Button(
                CreateReportGroupRowContextButtonId, 
                Resources.CreateGroupsContextMenuLabel)
                                  {
                                      Tag = "CreateReportGroup",
                                      OnAction = () => this.ribbonViewModel.CreateReportGroup(UserActionOrigin.RowContextMenu),
                                      IsVisible = this.ribbonViewModel.AreReportGroupsSupported,
                                      IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false
                                  };

            // The items are placed into a submenu in the existing row context menu. A separator is
            // added beside the submenu, and both receive CutElementName as their last argument.
            var rowContextMenu = new ContextMenu(RowContextMenuId)
                                     {
                                         Children = new GeneratedOfficeControl[]
                                                        {
                                                            new Menu(ReportingRowMenuId, Resources.OfficeConnectMenuCaption, CutElementName)
                                                                {
                                                                    // The whole submenu is shown only while logged in
                                                                    // and the active worksheet is not a planning sheet.
                                                                    // The second operand reads RibbonState directly and
                                                                    // is evaluated only when the user is logged in, so
                                                                    // this relies on RibbonState being set at those
                                                                    // times.
                                                                    Tag = "ReportingContextMenu",
                                                                    IsVisible =
                                                                        () =>
                                                                        this.ribbonViewModel.LogOnViewModel.IsLoggedIn
                                                                        && !this.ribbonViewModel.RibbonState
                                                                            .IsActiveWorksheetPlanning, 
                                                                    IsEnabled = () => this.contextMenuViewModel.AreElementsAvailable, 
                                                                    Children =
                                                                        new GeneratedOfficeControl[]
                                                                            {
                                                                                expandButton, 
                                                                                expandAllButton, 
                                                                                expandToLeafLevelButton, 
                                                                                expandToLevelButton, 
                                                                                modifyExpansionButton, 
                                                                                collapseButton, 
                                                                                menuSeparator1, 
                                                                                keepOnlyButton, 
                                                                                removeOnlyButton, 
                                                                                menuSeparator2, 
                                                                                clearDesignElementsButton, 
                                                                                cutButton, 
                                                                                copyButton, 
                                                                                pasteButton,
                                                                                menuSeparator3,
                                                                                rowCreateReportGroupButton
                                                                            }
                                                                }, 
                                                            new MenuSeparator("OfficeConnectRowMenuSeparator", CutElementName)
                                                        }
                                     };

            // Returns the row context menu extension, the first of the four context menus stored
            // by the constructor.
            return rowContextMenu;
        }

        /// <summary>
        /// Builds the column counterpart of the row submenu. The items and enabled rules are the
        /// same, but the ids, separator names and UserActionOrigin.ColumnContextMenu differ.
        /// </summary>
        private ContextMenu ReportingColumnContextMenu()
        {
            // Column expand. It uses the same CanExpand() check as the row version, with a
            // different origin so the view model can tell the two apart.
            var expandButton = new Button(ExpandColumnButtonId, Resources.ExpandContextButtonLabel)
                                   {
                                       Tag = "Expand", 
                                       OnAction = () => this.ribbonViewModel.Expand(UserActionOrigin.ColumnContextMenu), 
                                       IsEnabled =
                                           () =>
                                           (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                           && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                           && this.ribbonViewModel.CanExpand()
                                   };

            var expandAllButton = new Button(ExpandAllColumnButtonId, Resources.ExpandAllContextButtonLabel)
                                      {
                                          Tag = "ExpandAll", 
                                          OnAction = () => this.ribbonViewModel.ExpandAll(UserActionOrigin.ColumnContextMenu), 
                                          IsEnabled =
                                              () =>
                                              (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                              && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                              && this.ribbonViewModel.CanExpand()
                                      };

            var expandToLeafLevelButton = new Button(
                ExpandToLeafLevelColumnButtonId, 
                Resources.ExpandToLeafLevelContextButtonLabel)
                                              {
                                                  Tag = "ExpandToLeafLevel", 
                                                  OnAction =
                                                      () => this.ribbonViewModel.ExpandToLeafLevel(
                                                          UserActionOrigin.ColumnContextMenu), 
                                                  IsEnabled =
                                                      () =>
                                                      (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                           ?? false)
                                                      && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                                      && this.ribbonViewModel.CanExpand()
                                              };

            var expandToLevelButton = new Button(ExpandToLevelColumnButtonId, Resources.ExpandToLevelContextButtonLabel)
                                          {
                                              Tag = "ExpandToLevel", 
                                              OnAction =
                                                  () => this.ribbonViewModel.ExpandToLevel(
                                                      UserActionOrigin.ColumnContextMenu), 
                                              IsEnabled =
                                                  () =>
                                                  (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                       ?? false)
                                                  && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                                  && this.ribbonViewModel.CanExpand()
                                          };

            // Same == true guard as the row version: a null RibbonState makes the comparison false
            // before IsReportingWorkbook is read.
            var modifyExpansionButton = new Button(ModifyExpansionColumnButtonId, Resources.ModifyExpansionContextButtonLabel)
                                            {
                                                Tag = "ModifyExpansion",
                                                OnAction =
                                                    () => this.ribbonViewModel.ModifyExpansion(
                                                        UserActionOrigin.ColumnContextMenu),
                                                IsEnabled =
                                                    () =>
                                                        this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ==
                                                            true &&
                                                        this.ribbonViewModel.RibbonState.IsReportingWorkbook &&
                                                        this.ribbonViewModel.CanModifyExpansion()
                                            };

            var collapseButton = new Button(CollapseColumnButtonId, Resources.CollapseContextButtonLabel)
                                     {
                                         Tag = "Collapse", 
                                         OnAction = () => this.ribbonViewModel.Collapse(UserActionOrigin.ColumnContextMenu), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                             && this.ribbonViewModel.CanCollapse()
                                     };

            var menuSeparator1 = new MenuSeparator("columnMenuSeparator1");
            var keepOnlyButton = new Button(KeepOnlyColumnButtonId, Resources.KeepOnlyContextMenuLabel)
                                     {
                                         Tag = "KeepOnly", 
                                         OnAction = () => this.ribbonViewModel.KeepOnly(UserActionOrigin.ColumnContextMenu), 
                                         IsEnabled =
                                             () =>
                                             (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false)
                                             && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                             && this.ribbonViewModel.CanKeepOrRemoveOnly(true)
                                     };
            var removeOnlyButton = new Button(RemoveOnlyColumnButtonId, Resources.RemoveOnlyContextMenuLabel)
                                       {
                                           Tag = "RemoveOnly", 
                                           OnAction = () => this.ribbonViewModel.RemoveOnly(UserActionOrigin.ColumnContextMenu), 
                                           IsEnabled =
                                               () =>
                                               (this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure
                                                    ?? false)
                                               && (this.ribbonViewModel.RibbonState?.IsReportingWorkbook ?? false)
                                               && this.ribbonViewModel.CanKeepOrRemoveOnly(false)
                                       };

            var menuSeparator2 = new MenuSeparator("columnMenuSeparator2");
            var clearDesignElementsButton = new Button(
                ClearDesignElementsColumnContextButtonId, 
                Resources.ClearDesignElementsContextMenuButtonCaption)
                                                {
                                                    Tag = "ClearDesignElements", 
                                                    OnAction = this.contextMenuViewModel.ClearDesignElements, 
                                                    IsEnabled = this.contextMenuViewModel.CanClearDesignElements
                                                };

            var cutButton = new Button(CutColumnButtonId, Resources.CutContextMenuLabel, null, null, CutElementName)
                                {
                                    Tag = CutElementName + "Elements", 
                                    OnAction = () => this.ribbonViewModel.CopyReportDefinition(true), 
                                    IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                };
            var copyButton = new Button(CopyColumnButtonId, Resources.CopyContextMenuLabel, null, null, CopyElementName)
                                 {
                                     Tag = CopyElementName + "Elements", 
                                     OnAction = () => this.ribbonViewModel.CopyReportDefinition(false), 
                                     IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                 };
            // Paste, bound like the row and ribbon versions to PasteReportDefinition and
            // CanPasteReportDefinition.
            var pasteButton = new Button(PasteColumnButtonId, Resources.PasteContextMenuLabel, null, null, PasteElementName)
                                  {
                                      Tag = PasteElementName + "Elements", 
                                      OnAction = this.ribbonViewModel.PasteReportDefinition, 
                                      IsEnabled = this.ribbonViewModel.CanPasteReportDefinition
                                  };

            var menuSeparator3 = new MenuSeparator("columnMenuSeparator3");
            // The column version's Tag is "CreateReportGroups", while the row version's is
            // "CreateReportGroup". Visibility uses the same AreReportGroupsSupported check.
            var columnCreateReportGroupButton = new Button(
                CreateReportGroupColumnContextButtonId,
                Resources.CreateGroupsContextMenuLabel)
            {
                Tag = "CreateReportGroups",
                OnAction = () => this.ribbonViewModel.CreateReportGroup(UserActionOrigin.ColumnContextMenu),
                IsVisible = this.ribbonViewModel.AreReportGroupsSupported,
                IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditWorkbookStructure ?? false
            };

            // Attaches the submenu and a trailing separator to the existing column context menu,
            // in the same way as the row menu.
            var columnContextMenu = new ContextMenu(ColumnContextMenuId)
                                        {
                                            Children = new GeneratedOfficeControl[]
                                                           {
                                                               new Menu(
                                                                   ReportingColumnMenuId, 
                                                                   Resources.OfficeConnectMenuCaption, 
                                                                   CutElementName)
                                                                   {
                                                                       // Uses the same visibility and enabled rules as the
                                                                       // row submenu, so both menus appear and disappear
                                                                       // together.
                                                                       Tag = "ReportingContextMenu",
                                                                       IsVisible =
                                                                           () =>
                                                                           this.ribbonViewModel.LogOnViewModel.IsLoggedIn
                                                                           && !this.ribbonViewModel.RibbonState
                                                                               .IsActiveWorksheetPlanning, 
                                                                       IsEnabled =
                                                                           () => this.contextMenuViewModel.AreElementsAvailable, 
                                                                       Children =
                                                                           new GeneratedOfficeControl[]
                                                                               {
                                                                                   expandButton, 
                                                                                   expandAllButton, 
                                                                                   expandToLeafLevelButton, 
                                                                                   expandToLevelButton, 
                                                                                   modifyExpansionButton,
                                                                                   collapseButton, 
                                                                                   menuSeparator1, 
                                                                                   keepOnlyButton, 
                                                                                   removeOnlyButton, 
                                                                                   menuSeparator2, 
                                                                                   clearDesignElementsButton, 
                                                                                   cutButton, 
                                                                                   copyButton, 
                                                                                   pasteButton, 
                                                                                   menuSeparator3,
                                                                                   columnCreateReportGroupButton
                                                                               }
                                                                   }, 
                                                               new MenuSeparator("OfficeConnectColumnMenuSeparator", CutElementName)
                                                           }
                                        };

            // Returns the column context menu extension, stored second by the constructor.
            return columnContextMenu;
        }

        /// <summary>
        /// Builds the cell context menu extension. It holds detail, explore, view-by and clearing
        /// items, then a separator and the clipboard items. It has no expansion commands.
        /// </summary>
        private ContextMenu ReportingCellContextMenu
        {
            get
            {
                // Show details runs through ExecuteAsync, like the ribbon button. Its enabled
                // state comes from IsShowDetailsEnabled rather than CanShowDetails.
                var showDetailButton = new Button(
                    ShowDetailContextMenuButtonId, 
                    Resources.ShowDetailContextMenuButtonCaption)
                                           {
                                               Tag = "ShowDetails", 
                                               OnAction = async () => await this.ExecuteAsync(() => this.ribbonViewModel.ShowDetails()).ConfigureAwait(true), 
                                               IsVisible = () => this.ribbonViewModel.IsShowDetailSupported(), 
                                               IsEnabled = () => this.ribbonViewModel.RibbonState?.IsShowDetailsEnabled ?? false
                                           };

                // Reuses ExploreControlGroupId as its Tag. Its visibility and enabled state use
                // the same checks as the ribbon's explore cell button.
                var exploreButton = new Button(
                    CellExporerContextMenuButtonId, 
                    Resources.CellExplorerContextMenuButtonCaption)
                                        {
                                            Tag = ExploreControlGroupId, 
                                            OnAction = this.ribbonViewModel.ExploreSelection, 
                                            IsVisible = () => this.ribbonViewModel.IsCellExplorerSupported(), 
                                            IsEnabled = () => this.ribbonViewModel.RibbonState?.CanExploreSelection ?? false
                                        };

                // OnAction is the ShowViewByDialog method group, bound to ribbonViewModel when the
                // menu is built.
                var viewByButton = new Button(ViewByContextMenuButtonId, Resources.ViewByContextMenuButtonCaption)
                                       {
                                           Tag = "ViewBy", 
                                           OnAction = this.ribbonViewModel.ShowViewByDialog, 
                                           IsEnabled = () => this.ribbonViewModel.RibbonState?.CanPivotCoordinate ?? false
                                       };

                // Clear design elements, with the same context menu view model delegates as the
                // row and column menus.
                var clearDesignElementsButton = new Button(
                    ClearDesignElementsCellContextButtonId, 
                    Resources.ClearDesignElementsContextMenuButtonCaption)
                                                    {
                                                        Tag = "ClearDesignElements", 
                                                        OnAction = this.contextMenuViewModel.ClearDesignElements, 
                                                        IsEnabled = this.contextMenuViewModel.CanClearDesignElements
                                                    };

                // The only separator inside the cell submenu. It separates the clipboard items
                // from the reporting commands.
                var fileSeperator = new MenuSeparator("cellMenuSprator1");
                // Copy is created before cut, but the submenu lists cut first, because the
                // Children order decides placement, not the order of creation.
                var copyButton = new Button(CopyCellButtonId, Resources.CopyContextMenuLabel, null, null, CopyElementName)
                                     {
                                         Tag = CopyElementName + "Elements", 
                                         OnAction = () => this.ribbonViewModel.CopyReportDefinition(false), 
                                         IsEnabled =
                                             () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                     };
                // Cut passes true to CopyReportDefinition. It is enabled from
                // CanEditReportingDocument, like copy.
                var cutButton = new Button(CutCellButtonId, Resources.CutContextMenuLabel, null, null, CutElementName)
                                    {
                                        Tag = CutElementName + "Elements", 
                                        OnAction = () => this.ribbonViewModel.CopyReportDefinition(true), 
                                        IsEnabled =
                                            () => this.ribbonViewModel.RibbonState?.CanEditReportingDocument ?? false
                                    };
                // Paste, with the same delegates as the other paste items.
                var pasteButton = new Button(PasteCellButtonId, Resources.PasteContextMenuLabel, null, null, PasteElementName)
                                      {
                                          Tag = PasteElementName + "Elements", 
                                          OnAction = this.ribbonViewModel.PasteReportDefinition, 
                                          IsEnabled = this.ribbonViewModel.CanPasteReportDefinition
                                      };
                // Attaches the cell submenu and its trailing separator to the existing cell
                // context menu.
                var cellContextMenu = new ContextMenu(CellContextMenuId)
                                          {
                                              Children = new GeneratedOfficeControl[]
                                                             {
                                                                 new Menu(
                                                                     ReportingCellMenuId, 
                                                                     Resources.OfficeConnectMenuCaption, 
                                                                     CutElementName)
                                                                     {
                                                                         // Same visibility rule as the row and column
                                                                         // submenus: the user must be logged in and the sheet
                                                                         // must not be a planning sheet.
                                                                         Tag = "ReportingContextMenu",
                                                                         IsVisible =
                                                                             () =>
                                                                             this.ribbonViewModel.LogOnViewModel.IsLoggedIn
                                                                             && !this.ribbonViewModel.RibbonState
                                                                                 .IsActiveWorksheetPlanning, 
                                                                         IsEnabled =
                                                                             () =>
                                                                             this.contextMenuViewModel.AreElementsAvailable, 
                                                                         Children =
                                                                             new GeneratedOfficeControl[]
                                                                                 {
                                                                                     showDetailButton, 
                                                                                     exploreButton, 
                                                                                     viewByButton, 
                                                                                     clearDesignElementsButton, 
                                                                                     fileSeperator, 
                                                                                     cutButton, 
                                                                                     copyButton, 
                                                                                     pasteButton
                                                                                 }

                                                                     }, 
                                                                 new MenuSeparator("OfficeConnectCellMenuSeparator", CutElementName)
                                                             }
                                          };

                // Returns the cell context menu extension, stored third by the constructor.
                return cellContextMenu;
            }
        }

        /// <summary>
        /// Builds the sheet-tab extension: one copy report entry and a separator, both given
        /// SheetInsertPageId as their last argument.
        /// </summary>
        private ContextMenu ReportSheetContextMenu
        {
            get
            {
                // The entry is shown only while logged in. Its enabled state is the CanCopyReport
                // property of the context menu view model, read at each query. The dialog opens
                // through contextMenuViewModel, unlike the ribbon's copy report button, which uses
                // ribbonViewModel.
                var copyReportButton = new Button(
                    CopyReportCommandId, 
                    Resources.CopyReportContextMenuLabel, 
                    null, 
                    null, 
                    null, 
                    SheetInsertPageId)
                                           {
                                               OnAction = () => this.contextMenuViewModel.ShowCopyMoveSheetDialog(), 
                                               IsVisible = () => this.ribbonViewModel.LogOnViewModel.IsLoggedIn, 
                                               IsEnabled = () => this.contextMenuViewModel.CanCopyReport
                                           };

                // Attaches the entry and its separator to the existing sheet-tab menu named by
                // WorkbookContextMenuId.
                var sheetReportContextMenu = new ContextMenu(WorkbookContextMenuId)
                                                 {
                                                     Children = new GeneratedOfficeControl[]
                                                                    {
                                                                        copyReportButton, 
                                                                        new MenuSeparator(CopyReportSepratorId, SheetInsertPageId)
                                                                    }
                                                 };

                // Returns the sheet-tab extension, the last of the four context menus.
                return sheetReportContextMenu;
            }
        }

        /// <summary>Gets the main debug control group on Ribbon.</summary>
        public Group DebugControlGroup
        {
            // Builds the debug group each time it is read. The constructor reads it once and
            // places it last in the tab.
            get
            {
                // Label and button captions are literal strings rather than resources. The whole
                // group is hidden unless RibbonState reports EnableDebugFeatures; with RibbonState
                // null, ?? false keeps it hidden.
                var debugControlGroup = new Group("DebugGroup", "Debug")
                                            {
                                                Children = new GeneratedOfficeControl[]
                                                               {
                                                                   new Button("ShowDocumentXml", "Show Document Xml")
                                                                       {
                                                                           // Show Document Xml needs CanEditDocument. Restore
                                                                           // Hidden Sheets is enabled only while the user is
                                                                           // not logged in, and its async lambda awaits the
                                                                           // view model directly rather than going through
                                                                           // ExecuteAsync.
                                                                           IsEnabled = () => this.ribbonViewModel.RibbonState?.CanEditDocument ?? false,
                                                                           OnAction = () => this.ribbonViewModel.ShowDocumentXml()
                                                                       }, 
                                                                   new Button("RestoreHiddenSheets", "Restore Hidden Sheets")
                                                                       {
                                                                           IsEnabled = () => !this.ribbonViewModel.LogOnViewModel.IsLoggedIn,
                                                                           OnAction = async () => await this.ribbonViewModel.RestoreHiddenSheetsAsync()
                                                                       }
                                                               },
                                                IsVisible = () => this.ribbonViewModel.RibbonState?.EnableDebugFeatures ?? false
                                            };

                // Returns the debug group.
                return debugControlGroup;
            }
        }

        /// <summary>Asks Excel to re-evaluate whether the Apply group, and the controls in it, should be displayed.</summary>
        public void InvalidateApplyButton()
        {
            // Both apply forms and their entries are re-queried together. Only one form is visible
            // at a time, and their enabled states depend on the same log-on and element flags, so
            // refreshing just one form could leave the other stale after support changes.
            this.InvalidateControl(ApplySplitButtonId);
            this.InvalidateControl(ApplySplitButtonApplyButtonId);
            this.InvalidateControl(AppyToSelectionButtonId);
            this.InvalidateControl(ApplyAndExpandButton);
        }

        /// <summary>Asks Excel to re-evaluate the refresh button.</summary>
        public void InvalidateSelectionRefreshButton()
        {
            // Re-queries only the selection refresh entry. Its CanRefreshSelectedRange flag is the
            // one that changes with the selection.
            this.InvalidateControl(RefreshCurrentSelectionButtonId);
        }

        /// <summary>Method to raise event for ribbon button Update Elements.</summary>
        public void InvalidateUpdateElementsButton()
        {
            // The button's enabled state reads CanUpdateElements, which is read again only after
            // this invalidation or a wider one.
            this.InvalidateControl(UpdateElementsButtonId);
        }

        /// <summary>Method to raise event for ribbon buttons Refresh and Refresh Selected Sheets.</summary>
        public void InvalidateSelectedSheetsRefreshButtons()
        {
            // Re-queries the selected-sheets entry and the main refresh button, whose flags can
            // change when the sheet selection changes. The menu and the other entries are left as
            // they are.
            this.InvalidateControl(RefreshSelectedSheetsButtonId);
            this.InvalidateControl(RefreshButtonId);
        }

        /// <summary>Method to raise event for ribbon menu of Refresh.</summary>
        public void InvalidateAllRefreshButtons()
        {
            // Re-queries all five refresh ids, including the menu. The menu and the all-sheets
            // entry share CanRefreshWorkbook, so both have to be refreshed for their states to
            // match.
            this.InvalidateControl(RefreshButtonId);
            this.InvalidateControl(RefreshMenuId);
            this.InvalidateControl(RefreshCurrentSelectionButtonId);
            this.InvalidateControl(RefreshSelectedSheetsButtonId);
            this.InvalidateControl(RefreshAllSheetsButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the label apply button.</summary>
        public void InvalidateLabelApplyButton()
        {
            // Passes the labels button id; its enabled state reads CanApplyLabels.
            this.InvalidateControl(LabelsButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the copy report button.</summary>
        public void InvalidateCopyReportButton()
        {
            // Targets only the ribbon's copy report button. The sheet-tab copy report entry has a
            // different id and is not affected.
            this.InvalidateControl(CopyReportButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the label suppression button.</summary>
        public void InvalidateLabelSuppressionButton()
        {
            // Re-queries the label suppression button, whose visibility and enabled state both
            // come from view model methods.
            this.InvalidateControl(LabelSuppressionButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the selection properties button.</summary>
        public void InvalidateSelectionPropertiesButton()
        {
            // The selection properties button's enabled state reads CanApplySelectionProperties.
            this.InvalidateControl(SelectionPropertiesButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the show task pane button.</summary>
        public void InvalidateShowTaskPaneButton()
        {
            // Re-reads the task pane check box's pressed state from IsElementsTaskPaneVisible, so
            // the check mark follows changes made outside the ribbon.
            this.InvalidateControl(TaskPaneCheckboxId);
        }

        /// <summary>Asks Excel to re-evaluate the show filters button.</summary>
        public void InvalidateShowFiltersButton()
        {
            // The filters check box reads FiltersVisible from TaskPaneViewModel; a null
            // TaskPaneViewModel shows it unchecked.
            this.InvalidateControl(FiltersCheckboxId);
        }

        /// <summary>Asks Excel to re-evaluate the show review pane button.</summary>
        public void InvalidateShowReviewPaneButton()
        {
            // The review check box reads SelectionDefinitionVisible, again with a null
            // TaskPaneViewModel showing it unchecked.
            this.InvalidateControl(ReviewCheckboxId);
        }

        /// <summary>Asks Excel to re-evaluate the adaptive cells button.</summary>
        public void InvalidateAdaptiveCellsButton()
        {
            // The adaptive cells toggle's pressed state comes from
            // IsAdaptiveCellsEnabledOnCurrentSheet, which can change when the user switches
            // sheets.
            this.InvalidateControl(AdaptiveCellsButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the cell explorer button.</summary>
        public void InvalidateCellExplorerButton()
        {
            // Targets the ribbon's explore cell button only; the cell context menu item with the
            // same command has its own id.
            this.InvalidateControl(ExploreCellButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the view by button.</summary>
        public void InvalidateViewByButton()
        {
            // Re-queries the ribbon's view by button, enabled from CanPivotCoordinate.
            this.InvalidateControl(ViewByButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the repeating reports button.</summary>
        public void InvalidateRepeatingReportsButton()
        {
            // Re-queries the repeating reports button, enabled from CanCreateRepeatingReports.
            this.InvalidateControl(RepeatingReportsButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the clear data button.</summary>
        public void InvalidateClearDataButton()
        {
            // Re-queries the clear data button, enabled from CanClearData.
            this.InvalidateControl(ClearDataButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the show details button.</summary>
        public void InvalidateShowDetailsButton()
        {
            // Targets the ribbon's show detail button, not the cell context menu item.
            this.InvalidateControl(ShowDetailButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the update and manage buttons in groups ribbon group.</summary>
        public void InvalidateReportGroupButtons()
        {
            // Leaves out the create groups button on purpose: it is enabled from
            // CanEditWorkbookStructure, while these two share CanUpdateGroups.
            this.InvalidateControl(UpdateGroupsButtonId);
            this.InvalidateControl(ManageGroupsButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the set values button.</summary>
        public void InvalidateSetValuesButton()
        {
            // The set-values toggle's enabled and pressed states read CanSetValues and
            // IsSetValuesEnabledOnActiveSheet.
            this.InvalidateControl(SetValuesButtonId);
        }

        /// <summary>Asks Excel to re-evaluate the submit values button.</summary>
        public void InvalidateSubmitValuesButton()
        {
            // The submit button's enabled state reads ActiveSheetHasPendingChanges, which changes
            // as values are edited or submitted.
            this.InvalidateControl(SetValuesSubmitButtonId);
        }

        /// <summary>
        /// Wraps the asynchronous ribbon commands. A non-critical exception is logged, shown to the
        /// user by UnhandledExceptionHandler and then swallowed, so the click completes normally. A
        /// critical exception is logged and then rethrown to the caller.
        /// </summary>
        private async Task ExecuteAsync(Func<Task> func) {
            try {
                // ConfigureAwait(false) means the code after this await, including the catch
                // block, is not forced back onto the context that started the command.
                await func().ConfigureAwait(false);
            } catch (Exception exception) {
                // Every caught exception goes to the handler first, which logs it and shows a
                // message only for non-critical exceptions.
                this.UnhandledExceptionHandler(exception);
                // Only critical exceptions continue past the handler. Anything else ends here, and
                // the task completes without an error.
                if (exception.IsCriticalException())
                {
                    // A bare throw keeps the original stack trace of the critical exception.
                    throw;
                }
            }
        }

        /// <summary>Method to raise event for ribbon buttons Paste.</summary>
        public void InvalidatePasteButton()
        {
            // Paste's enabled state comes from the CanPasteReportDefinition method group. It is
            // re-queried here when clipboard content for report definitions may have changed.
            this.InvalidateControl(PasteButtonId);
        }

        /// <summary>Gets the action to handle unhandled exceptions.</summary>
        protected override Action<Exception> UnhandledExceptionHandler
        {
            // Returns a new delegate on each read. The delegate holds no state of its own, so any
            // instance behaves the same.
            get
            {
                // Logs first, then decides whether to show anything.
                return ex =>
                           {
                               // Every exception is logged, critical or not, before the message
                               // box check.
                               Logger.LogException(ex, "Unhandled exception caught on ribbon action.");
                               // Critical exceptions get no message box. ExecuteAsync rethrows
                               // them after this handler returns.
                               if (!ex.IsCriticalException())
                               {
                                   // One generic resource message is shown for any non-critical
                                   // failure; the details are only in the log.
                                   ApplicationMessageBox.Show(Resources.RibbonUnexpectedException);
                               }
                           };
            }
        }

        /// <summary>Method to raise event to invalidate ribbon control.</summary>
        /// <param name="controlId">The control id.</param>
        void IRibbonClient.InvalidateControl(string controlId)
        {
            // Inside the class, this.InvalidateControl binds to the accessible class member rather
            // than to this explicit interface implementation, so the call forwards the id instead
            // of calling itself again.
            this.InvalidateControl(controlId);
        }

        /// <summary>Method to raise event to invalidate all the controls in ribbon.</summary>
        void IRibbonClient.InvalidateAllControls()
        {
            // Forwards to the class's own InvalidateAllControls, the same member the apply buttons
            // call after applying elements.
            this.InvalidateAllControls();
        }
    }
}
