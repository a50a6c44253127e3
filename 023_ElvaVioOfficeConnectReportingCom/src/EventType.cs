/*
 * Gives each timed operation of the add-ins a fixed number and a readable label. TimingEventSource
 * takes these values in EventStarted, EventCompleted, SubEventStarted and SubEventCompleted, and a
 * sub event passes two members, the outer and the inner operation. Every member has an explicit
 * number, so its value stays the same when members are added, moved or removed. The Description
 * attribute only attaches text and does not change a value. The numbers in the first block have
 * gaps, while the block from ActionExecute on runs without any.
 */
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Event Types for logging
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Starts at 0, which is also the value of a default EventType, so an unset field reads as
        /// ExcelAddInStartup rather than as no event.
        /// </summary>
        [Description("Excel Add-in startup")]
        ExcelAddInStartup = 0,

        /// <summary>
        /// Values 0, 1 and 2 give one startup member to each of the Excel, Word and PowerPoint
        /// hosts, so a trace tells the hosts apart by number alone.
        /// </summary>
        [Description("Word Add-in startup")]
        WordAddInStartup = 1,

        [Description("PowerPoint Add-in startup")]
        PowerPointAddInStartup = 2,

        /// <summary>
        /// ReportPresentation (3) and SheetPresentation (6) are separate members, so sheet-level
        /// timing can be logged as a sub event of report-level timing through SubEventStarted.
        /// </summary>
        [Description("Report presentation")]
        ReportPresentation = 3,

        [Description("Initialize session")]
        InitializeSession = 4,

        [Description("Get report elements tree")]
        GetReportElementsTree = 5,

        [Description("Sheet presentation")]
        SheetPresentation = 6,

        /// <summary>
        /// The next member is 10, so 8 and 9 are unassigned; casting 8 to EventType still compiles
        /// and gives a value whose ToString is "8", since C# does not range-check enums.
        /// </summary>
        [Description("Workbook open")]
        WorkbookOpen = 7,

        /// <summary>
        /// Restore, upgrade and upgrade-container take 10, 11 and 12 in turn; because the numbers
        /// are written out, reordering these lines changes no value.
        /// </summary>
        [Description("Restore document")]
        RestoreDocument = 10,

        [Description("Upgrade document")]
        UpgradeDocument = 11,

        [Description("Upgrade document container")]
        UpgradeDocumentContainer = 12,

        /// <summary>
        /// WorkbookSave (13) is a different value from StoreDocument (168) and SaveFolioLocal (159)
        /// further down.
        /// </summary>
        [Description("Workbook save")]
        WorkbookSave = 13,

        [Description("Set document")]
        SetDocument = 14,

        /// <summary>
        /// CutDefinition, CopyDefinition and PasteDefinition (15 to 17) exist beside
        /// ReportDefinitionCut (152), ReportDefinitionCopy (151) and Paste (137); code that matches
        /// one set of values does not see the other.
        /// </summary>
        [Description("Cut report definition")]
        CutDefinition = 15,

        [Description("Copy report definition")]
        CopyDefinition = 16,

        [Description("Paste report definition")]
        PasteDefinition = 17,

        [Description("Update review pane")]
        UpdateReviewPane = 18,

        /// <summary>
        /// CreateRepeatingReports (19) and CreateRepeatingReportSheet (77) let a whole run and its
        /// per-sheet steps carry different numbers.
        /// </summary>
        [Description("Create repeating reports")]
        CreateRepeatingReports = 19,

        [Description("Copy sheet")]
        CopySheet = 20,

        [Description("Apply elements")]
        ApplyElements = 21,

        [Description("Clear elements")]
        ClearElements = 22,

        [Description("Toggle cell highlight")]
        ToggleCellHighlight = 23,

        [Description("Toggle suppress zero mode")]
        ToggleSuppressZeroMode = 24,

        [Description("Set tree data source")]
        SetTreeDataSource = 25,

        /// <summary>
        /// The label reads "Toggle filter enabled state" while the member is FilterEnabledChanged;
        /// labels are free text, not derived from member names, so renaming a member leaves its
        /// label as written.
        /// </summary>
        [Description("Toggle filter enabled state")]
        FilterEnabledChanged = 26,

        /// <summary>
        /// After 26 the values jump to 29, leaving 27 and 28 unassigned; Find, Replace, FindAll and
        /// ReplaceAll then take 29 to 32.
        /// </summary>
        [Description("Find")]
        Find = 29,

        [Description("Replace")]
        Replace = 30,

        [Description("Find All")]
        FindAll = 31,

        [Description("Replace All")]
        ReplaceAll = 32,

        [Description("Load filter selection")]
        LoadFilterSelection = 33,

        [Description("Load applied filters")]
        LoadAppliedFilters = 34,

        [Description("Update filters")]
        UpdateFilters = 35,

        /// <summary>
        /// ExcelAddInShutdown is 36 and the following member is 38, so 37 is unassigned; only the
        /// Excel host has a shutdown member.
        /// </summary>
        [Description("Excel Add-in shutdown")]
        ExcelAddInShutdown = 36,

        [Description("Check running OfficeConnect processes")]
        CheckRunningOfficeConnectProcesses = 38,

        [Description("Open Find/Replace")]
        OpenFindReplace = 39,

        [Description("Set Worksheet")]
        StoreWorksheet = 40,

        /// <summary>
        /// From here some labels end with a full stop and others do not; the attribute keeps the
        /// text exactly as given.
        /// </summary>
        [Description("Remove content/properties.")]
        RemoveReportDefinition = 41,

        /// <summary>
        /// ApplyInputTransformation through ApplyGridSurface are five consecutive service
        /// processing stages, 42 to 46, one number each.
        /// </summary>
        [Description("Apply service input transformation.")]
        ApplyInputTransformation = 42,

        [Description("Apply service validation processing.")]
        ApplyInputValidation = 43,

        [Description("Apply service UI processing.")]
        ApplyUserInterfaceProcessing = 44,

        [Description("Apply service document model processing.")]
        ApplyDocumentModelAction = 45,

        [Description("Apply service Grid surface processing.")]
        ApplyGridSurface = 46,

        [Description("Replace elements in a report part.")]
        ReplaceReportElementsAction = 47,

        [Description("Update or remove locations in the document.")]
        UpdateLocations = 48,

        /// <summary>
        /// GetOrCreateReportingDocument (49) and GetOrCreateReportingSheet (50) are separate values
        /// from the TTTApplySingleLocation members 176 and 177 and the DocumentManager members 120
        /// and 119.
        /// </summary>
        [Description("Get or Create a reporting document.")]
        GetOrCreateReportingDocument = 49,

        [Description("Get or Create a reporting sheet.")]
        GetOrCreateReportingSheet = 50,

        [Description("Processing of location(s) in an apply action.")]
        ApplyLocationProcessing = 51,

        [Description("Document model processing in an apply action.")]
        DocumentModelProcessing = 52,

        [Description("Sheet Change event processing in an apply action.")]
        SheetChangeEventProcessing = 53,

        [Description("Insert row processing in an apply action.")]
        InsertRowConditionally = 54,

        /// <summary>
        /// Per their labels, ApplySingleLocation (55) and ApplyMultipleLocations (56) split an
        /// apply by location count; TTApplySingleLocation (173) is a further, separate value.
        /// </summary>
        [Description("Apply an element to a single location.")]
        ApplySingleLocation = 55,

        [Description("Apply an element to multiple location.")]
        ApplyMultipleLocations = 56,

        [Description("Apply group elements.")]
        ApplyGroupElements = 57,

        [Description("Activate workbook.")]
        ActivateWorkbook = 58,

        [Description("Set the workbook to active.")]
        SetActiveWorkbook = 59,

        [Description("Invalidate the workbook view.")]
        InvalidateWorkbook = 60,

        [Description("Set the sheet to active.")]
        SetActiveSheet = 61,

        [Description("Changed Document.")]
        DocumentChanged = 62,

        /// <summary>
        /// The labels of 63, 64, 67 and 68 are written as identifiers rather than prose, so they
        /// display that way.
        /// </summary>
        [Description("GetReportDefinitionTree")]
        GetReportDefinitionTree = 63,

        [Description("ReloadSelectionDefinition")]
        ReloadSelectionDefinition = 64,

        [Description("Reload Sheet Filters")]
        ReloadFilters = 65,

        [Description("TaskPane SetActiveSheet")]
        SetTaskPaneActiveSheet = 66,

        [Description("ExcelSelectionChanged")]
        SelectionChanged = 67,

        [Description("ExcelSetLocationContext")]
        SetLocationContext = 68,

        [Description("CriteriaProvider work")]
        CriteriaProviderWork = 69,

        /// <summary>
        /// After CriteriaProviderWork (69) the next value is 71, so 70 is unassigned.
        /// </summary>
        [Description("Apply ReportGroup elements")]
        ApplyReportGroup = 71,

        [Description("Update ReportGroup elements in a workbook")]
        UpdateReportGroupsInWorkbook = 72,

        [Description("Executing the ApplyReportGroupAction")]
        ApplyReportGroupAction = 73,

        [Description("Update ReportGroup elements in a sheet")]
        UpdateReportGroupsInSheet = 74,

        [Description("Apply Labels to a sheet")]
        ApplyLabel = 75,

        [Description("Processing of location(s) as part of an action")]
        LocationProcessing = 76,

        [Description("Create repeating report sheet")]
        CreateRepeatingReportSheet = 77,

        [Description("Replace elements in a report part")]
        RemoveReportElementAction = 78,

        [Description("Enable and/or disable elements in a report group")]
        EnableDisableElementsInReportGroup = 79,

        /// <summary>
        /// Expand (80) and Collapse (81) sit beside DataExpand (116) and DataCollapse (115), each
        /// its own value.
        /// </summary>
        [Description("Expand")]
        Expand = 80,

        [Description("Collapse")]
        Collapse = 81,

        /// <summary>
        /// ClearData is 83, leaving 82 unassigned after Collapse (81).
        /// </summary>
        [Description("Clear data")]
        ClearData = 83,

        /// <summary>
        /// ShowDetails (84) and ShowDetail (165) differ by one letter but are distinct values, so a
        /// match must use the intended number, not a similar name.
        /// </summary>
        [Description("Show Details")]
        ShowDetails = 84,

        /// <summary>
        /// The members below take the numbers after the last one in use above.
        /// </summary>
        [Description("Action execute")]
        ActionExecute = 85,

        /// <summary>
        /// From ActionExecute (85) to Validation (188) each member is one higher than the last, and
        /// the members run in ordinal alphabetical order of their names.
        /// </summary>
        [Description("Action groups apply")]
        ActionGroupsApply = 86,

        [Description("Activate sheet")]
        ActivateSheet = 87,

        [Description("Add parts to group")]
        AddPartsToGroup = 88,

        [Description("All business rules")]
        AllBusinessRules = 89,

        /// <summary>
        /// Since each value is written out, placing a new member in its alphabetical slot must not
        /// renumber its neighbours; renumbering would give every later member a new value.
        /// </summary>
        [Description("Apply apply to locations")]
        ApplyApplyToLocations = 90,

        [Description("Apply create locations")]
        ApplyCreateLocations = 91,

        [Description("Apply fire change event")]
        ApplyFireChangeEvent = 92,

        [Description("Apply get document")]
        ApplyGetDocument = 93,

        [Description("Apply get sheet")]
        ApplyGetSheet = 94,

        [Description("Apply group")]
        ApplyGroup = 95,

        [Description("Apply insert row")]
        ApplyInsertRow = 96,

        [Description("Apply report")]
        ApplyReport = 97,

        [Description("Apply report criteria")]
        ApplyReportCriteria = 98,

        [Description("Apply report label operation")]
        ApplyReportLabelOperation = 99,

        /// <summary>
        /// ApplyReport (97) has five stage members, 100 to 104, whose labels share the "Apply
        /// report:" prefix, so they can be logged as sub events of ApplyReport.
        /// </summary>
        [Description("Apply report: Content generation")]
        ApplyReport_ContentGeneration = 100,

        [Description("Apply report: Document model")]
        ApplyReport_DocumentModel = 101,

        [Description("Apply report: Populate apply action input")]
        ApplyReport_PopulateApplyActionInput = 102,

        [Description("Apply report: Pre action validation")]
        ApplyReport_PreActionValidation = 103,

        [Description("Apply report: Validate apply")]
        ApplyReport_ValidateApply = 104,

        [Description("Apply rules")]
        ApplyRules = 105,

        [Description("Browse cells and part at locations for apply")]
        BrowseCellsAndPartAtLocationsForApply = 106,

        [Description("Calculate queries in camera")]
        CalculateQueriesInCamera = 107,

        [Description("Change sheet activation")]
        ChangeSheetActivation = 108,

        [Description("Clear content")]
        ClearContent = 109,

        [Description("Clear report definition")]
        ClearReportDefinition = 110,

        [Description("Create locations")]
        CreateLocations = 111,

        [Description("Create or update group")]
        CreateOrUpdateGroup = 112,

        [Description("Create report part")]
        CreateReportPart = 113,

        [Description("Create row locations")]
        CreateRowLocations = 114,

        [Description("Data collapse")]
        DataCollapse = 115,

        [Description("Data expand")]
        DataExpand = 116,

        [Description("Display apply action results")]
        DisplayApplyActionResults = 117,

        [Description("Document change")]
        DocumentChange = 118,

        [Description("Document manager get or create reporting sheet")]
        DocumentManagerGetOrCreateReportingSheet = 119,

        [Description("Document manager or create reporting document")]
        DocumentManagerOrCreateReportingDocument = 120,

        [Description("Edit report group")]
        EditReportGroup = 121,

        [Description("Execute logic")]
        ExecuteLogic = 122,

        [Description("Fetch location definition")]
        FetchLocationDefinition = 123,

        [Description("Find next")]
        FindNext = 124,

        [Description("Find replace show dialog")]
        FindReplaceShowDialog = 125,

        [Description("Get content")]
        GetContent = 126,

        [Description("Get elements")]
        GetElements = 127,

        /// <summary>
        /// GetElements (127) and GetElementsAsync (128) are separate values, so a synchronous and
        /// an asynchronous call are timed apart.
        /// </summary>
        [Description("Get elements async")]
        GetElementsAsync = 128,

        [Description("Get or create group")]
        GetOrCreateGroup = 129,

        [Description("Get properties")]
        GetProperties = 130,

        [Description("Grid surface")]
        GridSurface = 131,

        [Description("Insert multiple")]
        InsertMultiple = 132,

        [Description("Load document")]
        LoadDocument = 133,

        [Description("Location definition get tree")]
        LocationDefinitionGetTree = 134,

        [Description("Login progress")]
        LoginProgress = 135,

        [Description("Member apply")]
        MemberApply = 136,

        [Description("Paste")]
        Paste = 137,

        [Description("Perform apply action")]
        PerformApplyAction = 138,

        [Description("Perform task pane operation")]
        PerformTaskPaneOperation = 139,

        [Description("Populate report part content")]
        PopulateReportPartContent = 140,

        [Description("Refresh")]
        Refresh = 141,

        [Description("Refresh and present")]
        RefreshAndPresent = 142,

        [Description("Refresh sheet apply to worksheet")]
        RefreshSheetApplyToWorksheet = 143,

        [Description("Refresh sheet apply to worksheet changes")]
        RefreshSheetApplyToWorksheetChanges = 144,

        [Description("Remove definition")]
        RemoveDefinition = 145,

        [Description("Remove report element")]
        RemoveReportElement = 146,

        [Description("Repeating report copy")]
        RepeatingReportCopy = 147,

        [Description("Replace all service")]
        ReplaceAllService = 148,

        [Description("Replace command")]
        ReplaceCommand = 149,

        [Description("Replace report elements")]
        ReplaceReportElements = 150,

        [Description("Report definition copy")]
        ReportDefinitionCopy = 151,

        [Description("Report definition cut")]
        ReportDefinitionCut = 152,

        [Description("Report group apply")]
        ReportGroupApply = 153,

        [Description("Report guide")]
        ReportGuide = 154,

        [Description("Report highlight apply")]
        ReportHighlightApply = 155,

        [Description("Report rendering")]
        ReportRendering = 156,

        [Description("Retrieve description info")]
        RetrieveDescriptionInfo = 157,

        [Description("Retrieve report part apply account and time")]
        RetrieveReportPartApplyAccountAndTime = 158,

        [Description("Save folio local")]
        SaveFolioLocal = 159,

        [Description("Save report definition local")]
        SaveReportDefinitionLocal = 160,

        [Description("Set report suppression")]
        SetReportSuppression = 161,

        [Description("Set sheet state")]
        SetSheetState = 162,

        [Description("Sheet rename")]
        SheetRename = 163,

        [Description("Sheet selection change")]
        SheetSelectionChange = 164,

        [Description("Show detail")]
        ShowDetail = 165,

        [Description("Show element selection")]
        ShowElementSelection = 166,

        [Description("Spreadsheet application client get selected locations")]
        SpreadsheetApplicationClientGetSelectedLocations = 167,

        [Description("Store document")]
        StoreDocument = 168,

        [Description("Store document metadata")]
        StoreDocumentMetadata = 169,

        [Description("Store document sheet")]
        StoreDocumentSheet = 170,

        [Description("Store sheet")]
        StoreSheet = 171,

        [Description("Suppression toggle")]
        SuppressionToggle = 172,

        /// <summary>
        /// TTApplySingleLocation (173) is followed by six TTTApplySingleLocation members, 174 to
        /// 179, each naming one step.
        /// </summary>
        [Description("TT apply single location")]
        TTApplySingleLocation = 173,

        [Description("TTT apply single location conditional insert row")]
        TTTApplySingleLocationConditionalInsertRow = 174,

        [Description("TTT apply single location create location")]
        TTTApplySingleLocationCreateLocation = 175,

        [Description("TTT apply single location get or create reporting document")]
        TTTApplySingleLocationGetOrCreateReportingDocument = 176,

        [Description("TTT apply single location get or create reporting sheet")]
        TTTApplySingleLocationGetOrCreateReportingSheet = 177,

        [Description("TTT apply single location sheet changed")]
        TTTApplySingleLocationSheetChanged = 178,

        [Description("TTT apply single location update def")]
        TTTApplySingleLocationUpdateDef = 179,

        [Description("Update document manager")]
        UpdateDocumentManager = 180,

        [Description("Update groups")]
        UpdateGroups = 181,

        [Description("Update parts")]
        UpdateParts = 182,

        [Description("Upgrade")]
        Upgrade = 183,

        [Description("Upgrade document definition")]
        UpgradeDocumentDefinition = 184,

        [Description("Upgrade report definition manager")]
        UpgradeReportDefinitionManager = 185,

        [Description("Validate")]
        Validate = 186,

        [Description("Validate report label operation")]
        ValidateReportLabelOperation = 187,

        /// <summary>
        /// Validation is 188, the highest value; a member added after it takes 189 and leaves every
        /// existing value unchanged.
        /// </summary>
        [Description("Validation")]
        Validation = 188,
    }
}
