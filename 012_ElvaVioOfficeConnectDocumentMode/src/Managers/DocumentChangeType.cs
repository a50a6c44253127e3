namespace ElvaVio.OfficeConnect.DocumentModel.Managers;

/// <summary>
/// Kinds of change reported for a document; Unknown is the first member, so it is the default value
/// of an uninitialized change type.
/// </summary>
public enum DocumentChangeType
{
    /// <summary>
    /// Represents unknown type of change
    /// </summary>
    Unknown,
    /// <summary>
    /// Represents change in document definition that is added to Document
    /// </summary>
    DefinitionAdded,
    /// <summary>
    /// Represents change in the existing document definition associated with Document 
    /// </summary>
    DefinitionChanged,
    /// <summary>
    /// Sheets are added to the document.
    /// </summary>
    SheetsAdded,
    /// <summary>
    /// Sheets are removed from the document.
    /// </summary>
    SheetsRemoved,
    /// <summary>
    /// Sheets are reordered inside the document.
    /// </summary>
    SheetsReordered,
    /// <summary>
    /// The sheet definition of a sheet is changed.
    /// </summary>
    SheetDefinitionChanged,
    /// <summary>
    /// A sheet with coordinate pivot additions is added to the document.
    /// </summary>
    CoordinatePivotAdditions,
    /// <summary>
    /// Sheets of the document are changed, as when they are copied or moved.
    /// </summary>
    SheetChange,
    /// <summary>
    /// The document is created with its document definition.
    /// </summary>
    Created,
    /// <summary>
    /// The document definition is set on a document that had none.
    /// </summary>
    Open,
    /// <summary>
    /// The document definition of the document is replaced.
    /// </summary>
    Refresh,
    /// <summary>
    /// The report definition of a newly created document is edited.
    /// </summary>
    ReportDefinitionEdited,
    /// <summary>
    /// Report groups are removed from sheets to be cut and pasted.
    /// </summary>
    GroupCutPaste,
    /// <summary>
    /// The report hierarchies of sheets are refreshed.
    /// </summary>
    ReportRefresh,
    /// <summary>
    /// The report is displayed for the first time.
    /// </summary>
    InitialDisplay,
    /// <summary>
    /// The values of the document are calculated again.
    /// </summary>
    Recalculate,
    /// <summary>
    /// The document is refreshed again after a refresh.
    /// </summary>
    ReRefresh,
    /// <summary>
    /// The document is modified.
    /// </summary>
    Modified,
    /// <summary>
    /// A new document is created from another one.
    /// </summary>
    New,
    /// <summary>
    /// The document is read from the workbook.
    /// </summary>
    Read,
    /// <summary>
    /// The content of the document is changed.
    /// </summary>
    Content,
    /// <summary>
    /// A sheet of the document is renamed.
    /// </summary>
    SheetRenamed,
    /// <summary>
    /// A sheet of the document is being moved.
    /// </summary>
    SheetMove,
    /// <summary>
    /// A sheet of the document has been moved.
    /// </summary>
    SheetMoveFinished,
    /// <summary>
    /// All sheets are removed from the document.
    /// </summary>
    RemoveAllSheets,
    /// <summary>
    /// The initial layout of a sheet is created.
    /// </summary>
    CreateInitialSheetLayout,
    /// <summary>
    /// A change in the document definition, as <see cref="DefinitionChanged"/>.
    /// </summary>
    Definition = DefinitionChanged,
    /// <summary>
    /// A sheet is added to the document, as <see cref="SheetsAdded"/>.
    /// </summary>
    SheetAdded = SheetsAdded,
    /// <summary>
    /// A sheet is removed from the document, as <see cref="SheetsRemoved"/>.
    /// </summary>
    SheetRemoved = SheetsRemoved,
    /// <summary>
    /// A sheet is deleted from the document, as <see cref="SheetsRemoved"/>.
    /// </summary>
    SheetDeleted = SheetsRemoved,
    /// <summary>
    /// Several sheets are added to the document, as <see cref="SheetsAdded"/>.
    /// </summary>
    MultipleSheetsAdded = SheetsAdded
}
