using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Event Types for logging
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Values are set explicitly and some numbers are skipped, for example 8, 9, 27 and 28.
        /// Because logged and stored events identify themselves by number, existing values must
        /// never be renumbered or reused.
        /// </summary>
        [Description("Excel Add-in startup")]
        ExcelAddInStartup = 0,

        [Description("Word Add-in startup")]
        WordAddInStartup = 1,

        [Description("PowerPoint Add-in startup")]
        PowerPointAddInStartup = 2,

        [Description("Report presentation")]
        ReportPresentation = 3,

        [Description("Initialize session")]
        InitializeSession = 4,

        [Description("Get report elements tree")]
        GetReportElementsTree = 5,

        [Description("Sheet presentation")]
        SheetPresentation = 6,

        [Description("Workbook open")]
        WorkbookOpen = 7,

        /// <summary>
        /// The numbering jumps from 7 to 10 here. Any new member must take a number that is not
        /// already used.
        /// </summary>
        [Description("Restore document")]
        RestoreDocument = 10,

        [Description("Upgrade document")]
        UpgradeDocument = 11,

        [Description("Upgrade document container")]
        UpgradeDocumentContainer = 12,

        [Description("Workbook save")]
        WorkbookSave = 13,

        [Description("Set document")]
        SetDocument = 14,

        [Description("Cut report definition")]
        CutDefinition = 15,

        [Description("Copy report definition")]
        CopyDefinition = 16,

        [Description("Paste report definition")]
        PasteDefinition = 17,

        [Description("Update review pane")]
        UpdateReviewPane = 18,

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

        [Description("Toggle filter enabled state")]
        FilterEnabledChanged = 26,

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

        [Description("Excel Add-in shutdown")]
        ExcelAddInShutdown = 36,

        /// <summary>
        /// The number 37 is not used, so the sequence jumps from 36 to 38.
        /// </summary>
        [Description("Check running OfficeConnect processes")]
        CheckRunningOfficeConnectProcesses = 38,

        [Description("Open Find/Replace")]
        OpenFindReplace = 39,

        [Description("Set Worksheet")]
        StoreWorksheet = 40,

        [Description("Remove content/properties.")]
        RemoveReportDefinition = 41,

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
        /// The number 70 is not used, so the sequence jumps from 69 to 71.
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

        /// <summary>
        /// This Description is the same as the one on ReplaceReportElementsAction. Readers of logs
        /// must therefore tell the two apart by number, not by text.
        /// </summary>
        [Description("Replace elements in a report part")]
        RemoveReportElementAction = 78,

        [Description("Enable and/or disable elements in a report group")]
        EnableDisableElementsInReportGroup = 79,

        [Description("Expand")]
        Expand = 80,

        [Description("Collapse")]
        Collapse = 81,

        /// <summary>
        /// The number 82 is not used, so the sequence jumps from 81 to 83.
        /// </summary>
        [Description("Clear data")]
        ClearData = 83,

        [Description("Show Details")]
        ShowDetails = 84,
    }
}
