/*
 * Shows the user a modal dialog listing the conflicting and invalid merge items for one adaptive
 * sheet. ResolveConflicts returns at once when both sequences are empty. Otherwise, if another
 * sheet is active, it brings this sheet's worksheet to the front, turning on screen updating and
 * events only while it does so. It then restores those settings and opens the form owned by the
 * default message-box owner.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Forms = System.Windows.Forms;
using CoreApplication = System.Windows.Forms.Application;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class ChangeConflictHandler : IChangeConflictHandler
    {
        private readonly AdaptiveSheet sheet;

        public ChangeConflictHandler(AdaptiveSheet sheet)
        {
            if (sheet == null)
            {
                throw new System.ArgumentNullException("sheet");
            }

            this.sheet = sheet;
        }

        #region IChangeConflictHandler Members

        public void ResolveConflicts(IEnumerable<MergeItem> conflictItems, IEnumerable<MergeItem> invalidChanges)
        {
            if (conflictItems == null)
            {
                throw new ArgumentNullException("conflictItems");
            }
            if (invalidChanges == null)
            {
                throw new ArgumentNullException("invalidChanges");
            }

            // Both sequences are enumerated here and again by ToList below, so a lazily computed
            // query runs twice.
            if (!conflictItems.Any() && !invalidChanges.Any())
            {
                return;
            }

            var excelSheet = sheet.m_Sheet;
            // Activation happens only when the worksheet is not already active. The finally block
            // restores the caller's ScreenUpdating and EnableEvents values even if making the
            // sheet visible or activating it throws.
            if (excelSheet != excelSheet.Application.ActiveSheet)
            {
                var previousScreenUpdating = excelSheet.Application.ScreenUpdating;
                var previousEnableEvents = excelSheet.Application.EnableEvents;
                try
                {
                    excelSheet.Application.ScreenUpdating = true;
                    excelSheet.Application.EnableEvents = true;
                    excelSheet.Visible = Excel.XlSheetVisibility.xlSheetVisible;
                    excelSheet.Activate();
                    // DoEvents pumps pending window messages so the activation is processed before
                    // the modal dialog opens.
                    CoreApplication.DoEvents();
                }
                finally
                {
                    excelSheet.Application.ScreenUpdating = previousScreenUpdating;
                    excelSheet.Application.EnableEvents = previousEnableEvents;
                }
            }

            // The form binds lists: a binding source under Mono resets what it is given, which a query cannot do.
            using (var conflictForm = new ChangeConflictForm(conflictItems.ToList(), invalidChanges.ToList()))
            {
                conflictForm.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }

        #endregion
    }
}
