namespace ElvaVio.OfficeConnect.DocumentModel.Managers;

/// <summary>
/// Callbacks for document and sheet events. Sheet callbacks share SheetChangedEventArgs for both
/// changes and refreshes, so handlers must tell them apart by which method fired.
/// </summary>
public interface IDocumentEventInvoker
{
    /// <summary>
    /// Callback event that triggers when a sheet changes in a certain document.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="sheetChangedEventArgs">The event arguments</param>
    void OnSheetChanged(object sender, SheetChangedEventArgs sheetChangedEventArgs);

    /// <summary>
    /// Callback event that triggers when a sheet is refreshed in a certain document.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="sheetChangedEventArgs">The event arguments</param>
    void OnSheetRefreshed(object sender, SheetChangedEventArgs sheetChangedEventArgs);

    /// <summary>
    /// Callback event that triggers when a document is added to the document collection (document model).
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="documentAddedEventArgs">The event arguments.</param>
    void OnDocumentAdded(object sender, DocumentAddedEventArgs documentAddedEventArgs);

    /// <summary>
    /// Callback event that triggers when a document or its sheets change.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="documentChangedEventArgs">The event arguments.</param>
    void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs);

    /// <summary>
    /// Callback event that triggers when a document is created by the document manager.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="documentCreatedEventArgs">The event arguments.</param>
    void OnDocumentCreated(object sender, DocumentCreatedEventArgs documentCreatedEventArgs);
}
