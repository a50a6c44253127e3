// Stand-in for an Excel workbook (Microsoft.Office.Interop.Excel), continued: its application, its
// saved and final state, its built-in document properties and its activation. Excel is a host
// program and cannot run here.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Workbook"/>, continued.
    /// </summary>
    public partial class WorkbookClass
    {
        private DocumentPropertiesClass builtinDocumentProperties;

        /// <inheritdoc />
        public Application Application => this.ApplicationClass;

        /// <inheritdoc />
        public bool Final { get; set; }

        /// <inheritdoc />
        /// <remarks>A new workbook has nothing to save; a change to a cell marks it unsaved.</remarks>
        public bool Saved { get; set; } = true;

        /// <inheritdoc />
        /// <remarks>The workbook is never saved to a file, so it has a creation date but no save time.</remarks>
        public dynamic BuiltinDocumentProperties
        {
            get
            {
                if (this.builtinDocumentProperties == null)
                {
                    this.builtinDocumentProperties = new DocumentPropertiesClass();
                    this.builtinDocumentProperties.Add("Creation Date", false, MsoDocProperties.msoPropertyTypeDate, DateTime.Now);
                }

                return this.builtinDocumentProperties;
            }
        }

        /// <inheritdoc />
        public void Activate()
        {
            this.Windows[1].Activate();
        }

        /// <inheritdoc />
        /// <remarks>
        /// The workbook is never saved to a file, so closing it discards it, as closing without
        /// saving does.
        /// </remarks>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            ((WorkbooksClass)this.ApplicationClass.Workbooks).Close(this);
        }
    }
}
