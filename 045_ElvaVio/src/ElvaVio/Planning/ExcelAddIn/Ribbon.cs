/*
 * Runs the add-in's custom Excel ribbon tab and cell context menu, and takes over some of Excel's
 * built-in sort, filter and comment commands. Excel first asks GetCustomUI for the embedded XML,
 * then calls Ribbon_Load, which stores the IRibbonUI that every Invalidate call needs. The
 * constructor registers OfficeControl objects with the base class. Their label, enabled, visible
 * and pressed delegates are evaluated whenever Excel asks, reading live state from ThisAddIn:
 * login, edit mode, active sheet and view model. Context menu callbacks dispatch on control.Tag.
 * The sort and filter callbacks cancel the built-in command when the selection overlaps the
 * sheet's adaptive data range.
 */
using ElvaVio.Common.Office.CustomUi;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Strings = ElvaVio.Planning.ExcelAddIn.Strings;
using Logger = ElvaVio.Common.Logger;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Windows;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Exposed to COM so Excel can call the public callback methods named in the ribbon XML.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : CustomUiManager
    {
        // globals
        private ThisAddIn m_addin;
        /// <summary>
        /// Set only in Ribbon_Load, so it is null until Excel has loaded the ribbon. Methods that
        /// dereference it without a null check must not run before then.
        /// </summary>
        private Office.IRibbonUI m_ribbon;

        // Button Control IDs
        private const string AddSplitButtonId = "AddSplitButton";
        private const string DeleteSplitButtonId = "DeleteSplitButton";
        private const string RenameSplitButtonId = "RenameSplitButton";
        private const string AddRowButtonId = "AddRowButton";
        private const string DeleteRowButtonId = "DeleteRowButton";
        private const string DisplayOptionsButtonId = "DisplayOptionsButton";
        private const string SheetFiltersButtonId = "SheetFiltersButton";
        private const string SelectDimensionButtonId = "SelectDimensionButton";
        private const string SelectDimensionFormulaBarButtonId = "SelectDimensionFormulaBarButton";
        private const string SubmitButtonId = "SubmitButton";
        private const string LogInButtonId = "LogInButton";
        private const string ShowTaskPaneCheckBoxId = "ShowTaskPaneCheckBox";
        private const string RefreshModelButtonId = "RefreshModelButton";

        /// <summary>
        /// Built once, so the base class always receives the same delegate. It logs the exception
        /// and then shows the add-in's warning.
        /// </summary>
        private readonly Action<Exception> unhandledExceptionHandler;

        public Ribbon(ThisAddIn addin)
        {
            m_addin = addin;
            unhandledExceptionHandler = ex =>
            {
                Logger.LogException(ex);
                ThisAddIn.WarnOnUnhandledException(ex);
            };
            // Must run after m_addin is assigned. Some control groups bind method groups such as
            // m_addin.ShowSelectDimension while the controls are being built, and that would throw
            // on a null m_addin.
            InitializeControls();
        }

        // ShowTaskPane
        public bool ShowTaskPaneCheckboxEnabled
        {
            get
            {
                return showTaskPaneEnabled;
            }
            set
            {
                // The new value only reaches the UI because the next line invalidates the
                // checkbox, which makes Excel call its IsEnabled delegate again. That call
                // requires m_ribbon to be loaded.
                showTaskPaneEnabled = value;
                InvalidateShowTaskPaneCheckBox();
            }
        }
        private bool showTaskPaneEnabled = false;

        public RibbonViewModel getViewModel()
        {
            return m_addin.getRibbonViewModel();
        }

        /// <summary>
        /// The base class receives this handler, which routes callback exceptions to logging and a
        /// user warning.
        /// </summary>
        protected override Action<Exception> UnhandledExceptionHandler
        {
            get { return unhandledExceptionHandler; }
        }

        [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Would break binding")]
        private void InitializeControls()
        {
            // The tab label is a delegate, so the Excel version is checked each time Excel asks
            // for the label rather than once at startup.
            Controls.Add(new OfficeControl("AdaptiveTab")
            {
                GetLabel = () => OfficeTabLabel,
            });
            Controls.Add(ServerGroupControls);
            Controls.Add(RowGroupControls);
            Controls.Add(SplitGroupControls);
            Controls.Add(DimensionsGroupControls);
            Controls.Add(DisplayOptionsGroupControls);
            Controls.Add(SettingsGroupControls);
            Controls.Add(HelpGroupControls);
        }

        /// <summary>
        /// Refreshes only the controls whose enabled state depends on the sheet or the selection.
        /// Before Ribbon_Load it silently does nothing.
        /// </summary>
        public void InvalidateSheetUpdateControls()
        {
            if (m_ribbon != null)
            {
                m_ribbon.InvalidateControl(AddSplitButtonId);
                m_ribbon.InvalidateControl(DeleteSplitButtonId);
                m_ribbon.InvalidateControl(RenameSplitButtonId);
                m_ribbon.InvalidateControl(AddRowButtonId);
                m_ribbon.InvalidateControl(DeleteRowButtonId);
                m_ribbon.InvalidateControl(DisplayOptionsButtonId);
                m_ribbon.InvalidateControl(SheetFiltersButtonId);
                m_ribbon.InvalidateControl(SelectDimensionButtonId);
                m_ribbon.InvalidateControl(SelectDimensionFormulaBarButtonId);
            }
        }
        
        /// <summary>
        /// Unlike InvalidateSheetUpdateControls, this has no null check, so it must only be called
        /// after Ribbon_Load.
        /// </summary>
        public void InvalidateSubmitButton()
        {
            m_ribbon.InvalidateControl(SubmitButtonId);
        }

        /// <summary>
        /// The resource name is the namespace of ThisAddIn plus ".Ribbon.xml", matched without
        /// regard to case. If no such resource exists, GetResourceText returns null.
        /// </summary>
        public override string GetCustomUI(string RibbonID)
        {
            Logger.WriteVerbose("GetCustomUI called by Excel");
            return GetResourceText(typeof(ThisAddIn).Namespace + ".Ribbon.xml");
        }

        private string OfficeTabLabel
        {
            get
            {
                // Application.Version is a string such as "14.0". The Version parse gives Major 14
                // for it, and only that major version gets the upper-case label.
                var excelVersion = new Version(m_addin.Application.Version);
                if (excelVersion.Major == 14)
                { 
                    return RibbonStrings.PlanningTabLabelUpperCase;
                }
                else
                {
                    return RibbonStrings.PlanningTabLabel;
                }
            }
        }

        /// <summary>
        /// Makes Excel re-query every control's callbacks. A missing ribbon reference is logged as
        /// an error and the call is skipped instead of throwing.
        /// </summary>
        public void refreshRibbonFace()
        {
            Logger.WriteVerbose("Invalidating all ribbon controls.");

            Logger.WriteIf((m_ribbon == null), TraceEventType.Error, "m_ribbon reference is null, but shouldn't be.");
            if (m_ribbon != null)
            {
                m_ribbon.Invalidate();
            }
        }

        public bool editMode()
        {
            return m_addin.editMode;

        }

        #region "Server Group Callbacks" 
        /// <summary>
        /// The &amp;&amp; chain short-circuits, and order matters: CanPerformPlanningAction
        /// confirms activeSheet is non-null before ChangeList is dereferenced. Submit is enabled
        /// only outside edit mode, when logged in, with pending changes and with complete
        /// selections.
        /// </summary>
        private bool EnableSubmitButton()
        {
            RibbonViewModel rvm = getViewModel();
            return !editMode() &&
                    CanPerformPlanningAction() &&
                    m_addin.activeSheet.ChangeList.HasChanges &&
                    rvm.SelectionsComplete() ;
        }

        /// <summary>
        /// Shared precondition for most planning controls: the user is logged in and the add-in has
        /// an active sheet.
        /// </summary>
        private bool CanPerformPlanningAction()
        {
            return loggedIn() && (m_addin.activeSheet != null);
        }

        /// <summary>
        /// Telemetry is recorded before the submit runs, so it is sent even if DoSubmit fails.
        /// </summary>
        public void OnSubmitButton()
        {
            m_addin.TrackSubmitTelemetry();
            m_addin.DoSubmit();
        }
        #endregion

        #region "Row Group Callbacks" 

        /// <summary>
        /// Selection is cast with "as", so a non-range selection such as a chart gives null, and
        /// the context logic is still queried with it. activeSheet is only dereferenced after
        /// CanPerformPlanningAction has passed.
        /// </summary>
        private bool CanAddRow()
        {
            var selection = m_addin.Application.Selection as Excel.Range;
            UIContextLogic ctxt = m_addin.getUIContextLogicForTarget(selection);
            return CanPerformPlanningAction() && ctxt.CanAddRow && m_addin.activeSheet.HasCurrentSerialId
           && m_addin.activeSheet.AccountTree.grid != null;
        }

        public void OnAddRowButton()
        {
            m_addin.OnAddRowButtonClick();
        }

        #endregion

        #region Ribbon Controls

        private IEnumerable<OfficeControl> ServerGroupControls
        {
            get
            {
                // Each getter builds a new array, and InitializeControls reads it once. The first
                // entry is the group, followed by its buttons. Log in and log out use opposite
                // IsVisible tests, so exactly one of them is shown at any time.
                return new OfficeControl[]
                {
                    new OfficeControl("ServerGroup", RibbonStrings.ServerGroupLabel),
                    new Button(LogInButtonId, RibbonStrings.LogInButtonLabel, 
                        RibbonStrings.LogInButtonScreenTip, null, Properties.Resources.loginImage)
                    {
                        OnAction = () => m_addin.PerformLogin(false),
                        IsEnabled = () => !editMode(),
                        IsVisible = () => !loggedIn(),
                    },
                    new Button("LogOutButton", RibbonStrings.LogOutButtonLabel, 
                        RibbonStrings.LogOutScreenTip,
                        null, Properties.Resources.logoutImage)
                    {
                        OnAction = () => m_addin.doLogout(),
                        IsEnabled = () => !editMode(),
                        IsVisible = () => loggedIn(),
                    },
                    new Button("RefreshSheetButton", RibbonStrings.RefreshSheetButtonLabel, 
                        RibbonStrings.RefreshSheetButtonScreenTip, null, Properties.Resources.refreshSheetImage)
                    {
                        OnAction =() => OnRefreshButton(),
                        IsEnabled = () => EnableRefreshButton(),
                    },
                      new Button(RefreshModelButtonId, RibbonStrings.RefreshModelLabel,
                        RibbonStrings.RefreshModelTip, null, Properties.Resources.refreshModelImage) 
                    {
                        OnAction = () => m_addin.RefreshModel(),
                        IsEnabled = () => CanPerformPlanningAction(),
                    },
                    new Button(SubmitButtonId, RibbonStrings.SubmitButtonLabel, 
                        RibbonStrings.SubmitButtonScreenTip, null, Properties.Resources.submit_button)
                    {
                        OnAction =() => OnSubmitButton(),
                        IsEnabled = () => EnableSubmitButton()
                    },
                };
            }
        }

        private IEnumerable<OfficeControl> RowGroupControls
        {
            get
            {
                // Delete Row uses CanDeleteRow, which adds a single-row selection requirement on
                // top of the add-row checks.
                return new OfficeControl[]
                {
                    new OfficeControl("RowGroup", RibbonStrings.RowGroupLabel),
                    new Button(AddRowButtonId, RibbonStrings.AddRowButtonLabel, 
                        RibbonStrings.AddRowButtonScreenTip, null, Properties.Resources.addRowImage)
                    {
                        OnAction = () => OnAddRowButton(),
                        IsEnabled = () => CanAddRow(),
                    },
                    new Button(DeleteRowButtonId, RibbonStrings.DeleteRowButtonLabel, 
                        RibbonStrings.DeleteRowButtonScreenTip, null, Properties.Resources.deleteRowImage)
                    {
                        OnAction = () => OnDeleteRowButton(),
                        IsEnabled = () => CanDeleteRow(),

                    }
                };
            }
        }

        private IEnumerable<OfficeControl> SplitGroupControls
        {
            get
            {
                // Delete and Rename share CanEditSplit, so both buttons are always enabled or
                // disabled together.
                return new OfficeControl[]
                {
                    new OfficeControl("SplitsGroup", RibbonStrings.SplitGroupLabel),
                    new Button(AddSplitButtonId, RibbonStrings.AddSplitLabel, 
                        RibbonStrings.AddSplitScreenTip, null, Properties.Resources.AddSplitButtonImage)
                    {
                        OnAction = () => m_addin.AddSplit(),
                        IsEnabled = () => CanAddSplit(),
                    },
                    new Button(DeleteSplitButtonId, RibbonStrings.DeleteSplitLabel, 
                        RibbonStrings.DeleteSplitScreenTip,  null, Properties.Resources.DeleteSplitButtonImage)
                    {
                        OnAction = () => m_addin.DeleteSplit(),
                        IsEnabled = () => CanEditSplit(),
                    },
                     new Button(RenameSplitButtonId, RibbonStrings.RenameSplitLabel, 
                        RibbonStrings.RenameSplitScreenTip, null, Properties.Resources.RenameSplitButtonImage)
                    {
                        OnAction = () => m_addin.RenameSplit(),
                        IsEnabled = () => CanEditSplit(),
                    }
                };
            }
        }

        private IEnumerable<OfficeControl> DimensionsGroupControls
        {
            get
            {
                // These are method groups rather than lambdas, so they bind to the m_addin
                // instance present when the controls are built.
                return new OfficeControl[]
                {
                    new OfficeControl("DimensionsGroup", RibbonStrings.DimensionsGroupLabel),
                    new Button(SelectDimensionButtonId, RibbonStrings.SelectDimensionLabel,
                        RibbonStrings.SelectDimensionScreenTip, null, Properties.Resources.DimensionIcon)
                    {
                        OnAction = m_addin.ShowSelectDimension,
                        IsEnabled = m_addin.ShouldSelectDimensionBeEnabled
                    }
                };
            }
        }

        private IEnumerable<OfficeControl> DisplayOptionsGroupControls
        {
            get
            {
                // Display Options uses lambdas that read m_addin on every call, while Sheet
                // Filters binds method groups once during construction.
                return new OfficeControl[]
                {
                    new OfficeControl("DisplayOptionsGroup", RibbonStrings.DisplayOptionsGroupLabel),
                    new Button(DisplayOptionsButtonId, RibbonStrings.DisplayOptionsLabel,
                        RibbonStrings.DisplayOptionsScreenTip, null, Properties.Resources.DisplayOptionsImage)
                    {
                        OnAction = () => m_addin.ShowDisplayOptions(),
                        IsEnabled = () => m_addin.ShouldDisplayOptionsBeEnabled()
                    },
                    new Button(SheetFiltersButtonId, RibbonStrings.SheetFiltersLabel,
                        RibbonStrings.SheetFiltersScreenTip, null, Properties.Resources.SheetFiltersImage)
                    {
                        OnAction = m_addin.ShowSheetFilters,
                        IsEnabled = m_addin.ShouldSheetFiltersBeEnabled
                    },
                };
            }
        }

        private IEnumerable<OfficeControl> SettingsGroupControls
        {
            get
            {
                // IsPressed uses ?. and ??, so the two setting checkboxes show unchecked when
                // there is no view model. The task pane checkbox is enabled only when
                // ShowTaskPaneCheckboxEnabled is set and the user is logged in.
                return new OfficeControl[]
                {
                    new OfficeControl("SettingsGroup", RibbonStrings.SettingsGroupLabel),
                    new PressableControl("PreserveFormattingCheckBox", RibbonStrings.PreserveFormattingCheckBoxLabel, 
                        RibbonStrings.PreserveFormattingCheckBoxScreenTip, null)
                    {
                        IsEnabled = () => !editMode() && CanPerformPlanningAction(),
                        IsPressed = () => getViewModel()?.PreserveFormatting ?? false,
                        OnAction = pressed => m_addin.activeSheet.preserveFormatting = pressed
                    },
                    new PressableControl("GroupAccountsCheckBox", RibbonStrings.GroupAccountsCheckBoxLabel,
                        RibbonStrings.GroupAccountsCheckBoxScreenTip, null)
                    {
                        IsEnabled = () => !editMode() && CanPerformPlanningAction(),
                        IsPressed = () => getViewModel()?.GroupAccountsSetting ?? false,
                        OnAction = pressed => m_addin.groupAccounts(pressed)
                    },
                     new PressableControl(ShowTaskPaneCheckBoxId, RibbonStrings.ShowTaskPaneCheckBoxLabel,
                        RibbonStrings.ShowTaskPaneCheckBoxScreenTip, null)
                    {
                        IsEnabled = () => ShowTaskPaneCheckboxEnabled && m_addin.loggedIn(),
                        IsPressed = () => m_addin.IsActiveTaskPaneVisisble,
                        OnAction = pressed => m_addin.SetActiveTaskPaneVisibility(pressed)
                    },
                };
            }
        }

        private IEnumerable<OfficeControl> HelpGroupControls
        {
            get
            {
                // The group and the menu come first, then the three buttons. The null screen tips
                // and images leave those buttons with a label only.
                return new OfficeControl[]
                {
                    new OfficeControl("HelpGroup", RibbonStrings.HelpGroupLabel),
                    new OfficeControl("HelpMenu", RibbonStrings.HelpMenuLabel),
                    new Button("OnlineHelpButton", RibbonStrings.OnlineHelpButtonLabel, null, null)
                    {
                        OnAction = () => ShowOnlineHelp()
                    },
                    new Button("LicenseTermsButton", RibbonStrings.LicenseTermsButtonLabel, null, null)
                    {
                        OnAction = LicenseAgreement.ShowOnlineTerms
                    },
                    new Button("AboutButton", RibbonStrings.AboutButtonLabel, null, null)
                    {
                        OnAction = () => ShowAbout()
                    }
                };
            }
        }

        #endregion

        #region Right click context menu
        /// <summary>
        /// Whether the selected row can take a split is decided by the active sheet's
        /// SplitController. This method only adds the login and active-sheet precondition.
        /// </summary>
        private bool CanAddSplit()
        {
            return CanPerformPlanningAction() && m_addin.activeSheet.SplitController.CanAddSplitToSelectedRow;
        }

        private bool CanEditSplit()
        {
            return CanPerformPlanningAction() && m_addin.activeSheet.SplitController.CanEditSplitAtSelectedRow;
        }

        /// <summary>
        /// Used only for the context menu's ViewByMode item, so the toggle is offered only where
        /// the selection's context logic allows it.
        /// </summary>
        private bool CanToggleViewByMode()
        {
            var selection = m_addin.Application.Selection as Excel.Range;
            UIContextLogic ctxt = m_addin.getUIContextLogicForTarget(selection);

            return CanPerformPlanningAction() && ctxt.CanToggleViewByMode;
        }

        /// <summary>
        /// Besides the add-row style checks, the selection must be a non-null range with exactly
        /// one row. For example, A5:C5 has Rows.Count 1 and is allowed, while A5:A6 has 2 and
        /// disables delete.
        /// </summary>
        private bool CanDeleteRow()
        {
            var selection = m_addin.Application.Selection as Excel.Range;
            UIContextLogic ctxt = m_addin.getUIContextLogicForTarget(selection);
            return CanPerformPlanningAction() && ctxt.CanDeleteRow && m_addin.activeSheet.HasCurrentSerialId
            && m_addin.activeSheet.AccountTree.grid != null && selection != null && selection.Rows.Count == 1;
        }

        /// <summary>
        /// Also requires the selection to lie in the adaptive ranges, which CanAddRow does not
        /// check.
        /// </summary>
        private bool CanSplitRow()
        {
            var selection = m_addin.Application.Selection as Excel.Range;
            UIContextLogic ctxt = m_addin.getUIContextLogicForTarget(selection);
            return CanPerformPlanningAction() && ctxt.CanSplitRow && ctxt.InAdaptiveRanges && m_addin.activeSheet.HasCurrentSerialId
            && m_addin.activeSheet.AccountTree.grid != null;
        }

        /// <summary>
        /// Cell explorer is offered only for a selection inside the adaptive ranges.
        /// </summary>
        private bool CanExploreCell()
        {
            var selection = m_addin.Application.Selection as Excel.Range;
            UIContextLogic ctxt = m_addin.getUIContextLogicForTarget(selection);
            return CanPerformPlanningAction() && ctxt.CanExploreCell && ctxt.InAdaptiveRanges;
        }

        public void OnDeleteRowButton()
        {
            m_addin.OnDeleteRowButtonClick();
        }

        #endregion

        #region Planning
        /// <summary>
        /// Refresh is also disabled in offline mode, which Submit does not check.
        /// </summary>
        private bool EnableRefreshButton()
        {
            RibbonViewModel rvm = getViewModel();
            return !editMode() && CanPerformPlanningAction() && rvm.SelectionsComplete() && !rvm.OfflineMode;
        }

        public void OnRefreshButton()
        {
            m_addin.doRefreshSheet();
        }

        #endregion

        #region Help and misc menu items
        public void ShowAbout()
        {
            using (AboutForm aboutForm = new AboutForm())
            {
                aboutForm.CopyrightText = String.Format(CultureInfo.CurrentCulture, Strings.CopyrightText, DateTime.Now.Year);
                aboutForm.ProductDisplayName = OfficeConnect.Common.CommonStrings.PlanningProductName;
     
                var assemblyLocation = Assembly.GetExecutingAssembly().Location;
                // The shown version comes from the executing assembly file's ProductVersion,
                // parsed into a Version.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(assemblyLocation);
                aboutForm.Version = new Version(info.ProductVersion);

                // The using block disposes the form once the modal dialog has closed.
                aboutForm.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }

        public void ShowOnlineHelp()
        {
            string urlString = Properties.Resources.ExcelBasedPlanningHelpURL;
            Uri urlResult;
            // The help URL is opened only if it parses as an absolute URI. Otherwise a standard
            // error message is shown and nothing is launched.
            if (Uri.TryCreate(urlString, UriKind.Absolute, out urlResult))
            {
                // The empty using block only disposes the Process object that Process.Start
                // returns.
                using (Process.Start(urlString))
                {
                }
            }
            else
            {
                Utilities.standardErrorMsg(Properties.Resources.HelpURLError);
            }
        }

        /// <summary>
        /// Dereferences m_ribbon without a check, so it is only valid after Ribbon_Load. The
        /// ShowTaskPaneCheckboxEnabled setter depends on this.
        /// </summary>
        public void InvalidateShowTaskPaneCheckBox()
        {
            m_ribbon.InvalidateControl(ShowTaskPaneCheckBoxId);
        }

        public bool loggedIn()
        {
            return m_addin.loggedIn();
        }

        #endregion
        #region Utilities
        /// <summary>
        /// Scans every manifest resource name and compares case-insensitively. It returns the text
        /// of the first match, or null when none matches.
        /// </summary>
        private static string GetResourceText(String resourceName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (sr != null)
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The predicate is evaluated twice. The first result decides whether doQuery runs, and the
        /// second, taken after the query, is what is returned. For example, true before and false
        /// after gives false.
        /// </summary>
        public bool doQueryIf(Func<bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            if (predicate())
            {
                m_addin.doQuery(false, false, false);
            }
            return predicate();
        }

        /// <summary>
        /// Returns true when the window's selection overlaps the adaptive data range widened two
        /// rows upward. It can also show msg when that happens. With no active sheet, no range
        /// selection or no cached range, it returns false.
        /// </summary>
        bool checkRangeTemplate(Office.IRibbonControl control, string msg, bool showMsg = true)
        {
            //ret true if there is unsupported range
            if (null == m_addin.activeSheet)
            {
                return false;
            }

            // For these callbacks the control's Context is the Excel window. The "as" casts yield
            // null for anything else, which ends in a false result.
            Excel.Window window = control.Context as Excel.Window;
            Excel.Range sel = window?.Selection as Excel.Range;
            if (null == sel)
            {
                return false;
            }

            Excel.Range cachedRange = Globals.ThisAddIn.activeSheet.m_Sheet
                .GetAdaptiveDataRangeWithAccounts();

            if (null == cachedRange)
            {
                return false;
            }


            // enlarge some rows to case the columns in row splits in template
            cachedRange = cachedRange.Offset[-2];
            // The range is moved up two rows and then grown by two rows, so only its top edge
            // moves. For example, rows 10–20 become rows 8–18 after the offset and rows 8–20 after
            // the resize to 13 rows.
            cachedRange = cachedRange.Resize[cachedRange.Rows.Count + 2];

            // Intersect returns null when the ranges do not overlap, which is the "allowed" case.
            Excel.Range intersectRange = Globals.ThisAddIn.Application
                .Intersect(cachedRange, sel);

            if (null != intersectRange)
            {
                if (showMsg)
                {
                    System.Windows.MessageBox.Show(msg);
                }
                return true;
            }

            return false;
        }
        #endregion

        #region Button Click Handlers

        /// <summary>
        /// Excel calls this once the custom UI is loaded. A null argument is logged but still
        /// stored.
        /// </summary>
        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            Logger.WriteVerbose("OnLoad method called by Excel");

            Logger.WriteIf((ribbonUI == null), TraceEventType.Error, "Ribbon object is null, but shouldn't be.");
            m_ribbon = ribbonUI;
        }
        #endregion

        #region Sorting and filtering callbacks

        public void CustomSortAscendingExcel
            (Office.IRibbonControl control, ref bool cancel)
        {
            // A repurposed built-in command: setting cancel to true stops Excel's own sort when
            // the selection touches the template range. The user is told why.
            cancel = checkRangeTemplate(control, Strings.SortingNotSupported);
        }

        public void CustomSortDescendingExcel
            (Office.IRibbonControl control, ref bool cancel)
        {
            cancel = checkRangeTemplate(control, Strings.SortingNotSupported);
        }

        public void CustomSortCustomExcel
            (Office.IRibbonControl control, ref bool cancel)
        {
            cancel = checkRangeTemplate(control, Strings.SortingNotSupported);
        }

        public void CustomSortDialog
            (Office.IRibbonControl control, ref bool cancel)
        {
            cancel = checkRangeTemplate(control, Strings.SortingNotSupported);
        }


        /// <summary>
        /// The filter toggle is blocked only when it is being turned on. Turning filtering off is
        /// never cancelled, and no message is shown in that case.
        /// </summary>
        public void CustomFilter(Office.IRibbonControl control, bool pressed, ref bool cancel)
        {
            cancel = pressed ? checkRangeTemplate(control, Strings.ActionNotSupported) : false;
        }

        public void CustomAdvancedFilterDialog
            (Office.IRibbonControl control, ref bool cancel)
        {
            cancel = checkRangeTemplate(control, Strings.ActionNotSupported);
        }

        /// <summary>
        /// Generic Excel control to disable built in sorting and filtering capabilities for a split row
        /// for sorting and filtering my the row values and not by aggregates.
        /// </summary>
        public bool GenericExcelControl_getEnabled(Office.IRibbonControl control)
        {
            // The same overlap test, without a message, disables the built-in control whenever the
            // selection touches the template.
            return !checkRangeTemplate(control, string.Empty, false);
        }

        /// <summary>
        /// Outside the template, the comment control is always enabled. Inside, it is enabled only
        /// if CellNotesHelper allows changing the note for the current selection.
        /// </summary>
        public bool ExcelCommentControl_getEnabled(Office.IRibbonControl control)
        {
            if (!checkRangeTemplate(control, string.Empty, false))
            {
                return true;
            }

            var selection = Globals.ThisAddIn.Application.Selection as Excel.Range;
            return selection != null && CellNotesHelper.CanModifyNote(m_addin.activeSheet, selection);
        }

        #endregion

        #region Context menu event handlers

        public string GetContextMenuLabel(Office.IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Labels are chosen by the control's Tag. An unknown tag falls through and returns
            // null.
            switch (control.Tag)
            {
                case "AdaptiveMenu":
                    return Strings.PlanningContextMenuTitle;
                case "CellExplorer":
                    return Strings.CellExplorerLabel;
                case "AddRow":
                    return Strings.AddRowLabel;
                case "DeleteRow":
                    return Strings.DeleteRowLabel;
                case "SplitRow":
                    return Strings.SplitRowLabel;
                case "AddSplit":
                    return Strings.AddSplitCommandLabel;
                case "DeleteSplit":
                    return Strings.DeleteSplitCommandLabel;
                case "RenameSplit":
                    return Strings.RenameSplitCommandLabel;
                case "RowDetails":
                    return Strings.RowDetailsLabel;
                case "FormulaBarSelectDimension":
                    return Strings.SelectDimensionFormulaBarContextMenuLabel;
                case "SelectDimension":
                    return Strings.SelectDimensionLabel;
                case "ViewByMode":
                    // Any mode other than ViewByPlan gets the level label, and ViewByPlan gets the
                    // account label.
                    if (m_addin.activeSheet.ViewByMode != ViewMode.ViewByPlan)
                    {
                        return Strings.ViewByLevelLabel;
                    }
                    else
                    {
                        return Strings.ViewByAccountLabel;
                    }
            }
            return null;
        }

        public bool GetContextMenuVisible(Office.IRibbonControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Tags map to the same checks the ribbon buttons use. Delete and rename splits share
            // one check, as do both dimension tags. An unknown tag hides the item.
            switch (control.Tag)
            {
                case "AdaptiveMenu":
                    // The planning submenu appears only when the selection overlaps the widened
                    // template range.
                    return checkRangeTemplate(control, string.Empty, false);
                case "CellExplorer":
                    return CanExploreCell();
                case "AddRow":
                    return CanAddRow();
                case "DeleteRow":
                    return CanDeleteRow();
                case "SplitRow":
                    return CanSplitRow();
                case "AddSplit":
                    return CanAddSplit();
                case "DeleteSplit":
                case "RenameSplit":
                    return CanEditSplit();
                case "RowDetails":
                    return m_addin.ShouldRowDetailsBeEnabled();
                case "ViewByMode":
                    return CanToggleViewByMode();
                case "FormulaBarSelectDimension":
                case "SelectDimension":
                    return m_addin.ShouldSelectDimensionBeEnabled();
            }

            return false;
        }

        /// <summary>
        /// The context menu handlers ignore the control argument and call the same ThisAddIn
        /// methods as the matching ribbon buttons.
        /// </summary>
        public void ExploreCell(Office.IRibbonControl control)
        {
            m_addin.ExploreCell();
        }

        public void AddRow(Office.IRibbonControl control)
        {
            m_addin.OnAddRowButtonClick();
        }

        public void DeleteRow(Office.IRibbonControl control)
        {
            m_addin.OnDeleteRowButtonClick();
        }

        public void SplitRow(Office.IRibbonControl control)
        {
            m_addin.SplitRow();
        }

        public void AddSplit(Office.IRibbonControl control)
        {
            m_addin.AddSplit();
        }

        public void DeleteSplit(Office.IRibbonControl control)
        {
            m_addin.DeleteSplit();
        }

        public void RenameSplit(Office.IRibbonControl control)
        {
            m_addin.RenameSplit();
        }

        public void ShowRowDetails(Office.IRibbonControl control)
        {
            m_addin.ShowRowDetails();
        }

        public void SelectDimension(Office.IRibbonControl control)
        {
            m_addin.ShowSelectDimension();
        }

        public void ToggleViewByMode(Office.IRibbonControl control)
        {
            m_addin.ToggleViewByMode();
        }

        #endregion
    }
}
