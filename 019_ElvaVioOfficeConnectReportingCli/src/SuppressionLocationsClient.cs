/*
 * Decides whether the label-suppression dialog may open for the current selection, and opens it or
 * reuses the one already open. CanShow needs a non-helper sheet and exactly one selected row
 * location, and then checks the stored report part when one can be found. Show closes a form that
 * belongs to another workbook or sheet. It then either retargets the live view model or builds a
 * new view model and a modeless form owned by the workbook window. The form, view model and
 * identity pair are shared state. Form_FormClosed clears the form and view model, so the next Show
 * builds new ones.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using System;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;

/// <summary>
/// Keeps at most one suppression dialog open at a time. A second Show call for the same workbook and
/// sheet while it is open reuses the form and view model and only retargets the selection.
/// </summary>
public sealed class SuppressionLocationsClient : IDisposable, ISuppressionLocationsClient
{
    private LabelSuppressionForm form;
    private LabelSuppressionViewModel viewModel;
    /// <summary>
    /// Workbook identity and sheet identifier recorded when the current form was created. Show
    /// compares them with the caller's to decide reuse. They are only read while form is non-null.
    /// </summary>
    private Identity formWorkbookIdentity;
    private string formSheetIdentifier;

    public bool CanShow(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager)
    {
        if (workbookClient is null)
        {
            throw new ArgumentNullException(nameof(workbookClient));
        }
        if (worksheetClient is null)
        {
            throw new ArgumentNullException(nameof(worksheetClient));
        }
        if (documentManager is null)
        {
            throw new ArgumentNullException(nameof(documentManager));
        }

        if (worksheetClient.SheetType == OfficeConnect.Common.SheetType.HelperSheet)
        {
            return false;
        }

        var selectedLocations = worksheetClient.WorksheetLocationProvider.GetSelectedLocations();
        // True only when the selection is a single cell-reference location whose cell location has
        // the row identity. Two selected locations, or one location that is not a cell reference,
        // give false.
        var rowSelected = selectedLocations.HasOnlyOneItem()
            && selectedLocations.Single() is CellReferenceLocationInfo cellLocation
            && cellLocation.CellLocationInfo.Identity == LocationInfo.RowLocationInfoIdentity;

        if (!rowSelected)
        {
            return false;
        }

        // Each lookup that finds nothing (empty document id, no document, empty sheet id, no
        // sheet) returns true. Missing stored data allows the dialog rather than blocking it.
        var documentId = ((IDocumentContainerClient)workbookClient).GetDocumentId();
        if (documentId == Guid.Empty)
        {
            return true;
        }

        var document = documentManager.GetDocument(documentId);
        if (document == null)
        {
            return true;
        }

        var sheetId = worksheetClient.GetSheetId();
        if (sheetId == Guid.Empty)
        {
            return true;
        }

        var sheet = document.GetSheet(sheetId);
        if (sheet == null)
        {
            return true;
        }

        // The first selected location is mapped through the workbook's location manager to find
        // its report part. With a part found, the dialog is allowed only if the part has no
        // criteria and its suppressions have no selection properties.
        var reportPart = sheet.GetReportPart(((IDocumentContainerClient)workbookClient).LocationManager.GetLocation(selectedLocations.First()));
        return reportPart == null || (!reportPart.HasCriteria && !reportPart.Suppressions.HasSelectionProperties);
    }

    public void Show(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, DataSession dataSession, IApplicationSettings applicationSettings)
    {
        if (workbookClient is null)
        {
            throw new ArgumentNullException(nameof(workbookClient));
        }
        if (worksheetClient is null)
        {
            throw new ArgumentNullException(nameof(worksheetClient));
        }
        if (documentManager is null)
        {
            throw new ArgumentNullException(nameof(documentManager));
        }
        if (dataSession is null)
        {
            throw new ArgumentNullException(nameof(dataSession));
        }
        if (applicationSettings is null)
        {
            throw new ArgumentNullException(nameof(applicationSettings));
        }

        var selectedLocations = worksheetClient.WorksheetLocationProvider.GetSelectedLocations();
        // Unlike CanShow, which returns false, a selection with zero or several locations throws
        // here.
        if (selectedLocations.Count() != 1)
        {
            throw new InvalidOperationException($"There must be exactly one location selected when creating this view model.");
        }

        // The FormClosed handler is detached and the fields are cleared before Close, so closing
        // the old form does not run the handler. The branch below then builds a new form for the
        // new workbook or sheet.
        if (form != null && (formWorkbookIdentity != workbookClient.Identity || formSheetIdentifier != worksheetClient.GetSheetIdentifier()))
        {
            var oldForm = form;
            oldForm.FormClosed -= Form_FormClosed;
            form = null;
            viewModel = null;
            oldForm.Close();
        }

        // Same workbook and sheet with a live form: the view model is cleared and pointed at the
        // new selection, and no new window is made.
        if (form != null && viewModel != null)
        {
            viewModel.Clear();
            viewModel.SetSelectedLocation(selectedLocations.First());
        }
        else
        {
            var reportDate = GetReportDate(documentManager, workbookClient, dataSession);
            viewModel = new LabelSuppressionViewModel(workbookClient, worksheetClient, documentManager, reportDate, new ReportInstanceInfo(dataSession.DataInstance), selectedLocations.First(), applicationSettings);
            formWorkbookIdentity = workbookClient.Identity;
            formSheetIdentifier = worksheetClient.GetSheetIdentifier();

            form = new LabelSuppressionForm(viewModel, workbookClient.DialogClient);
            // The form is owned by the workbook's native window. FormClosed is attached after
            // Show.
            form.Show(new Win32Window(((IDocumentContainerClient)workbookClient).WindowHandle));
            form.FormClosed += Form_FormClosed;
        }
    }

    /// <summary>
    /// Uses the report document definition's date, or today when no definition exists. The data
    /// session's calendar manager then maps that date to a valid report date.
    /// </summary>
    private static DateTime GetReportDate(DocumentManager documentManager, IWorkbookClient workbookClient, DataSession dataSession)
    {
        var documentDefinition = documentManager.GetReportDocumentDefinition((IDocumentContainerClient)workbookClient);

        var reportDate = documentDefinition?.ReportDate ?? DateTime.Today;
        return dataSession.CalendarManager.GetValidReportDate(reportDate);
    }

    /// <summary>
    /// Resetting both fields makes the next Show create a fresh view model and form. A null sender
    /// throws.
    /// </summary>
    private void Form_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
        if (sender == null)
        {
            throw new ArgumentNullException(nameof(sender));
        }
        form = null;
        viewModel = null;
    }

    /// <summary>
    /// Only an open form is disposed. The view model and recorded identities are left as they are.
    /// </summary>
    public void Dispose()
    {
        form?.Dispose();
    }
}
