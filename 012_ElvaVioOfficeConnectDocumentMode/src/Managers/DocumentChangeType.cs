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
    /// A change in the document definition, as <see cref="DefinitionChanged"/>.
    /// </summary>
    Definition = DefinitionChanged
}
