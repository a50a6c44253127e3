/*
 * Records which sheet an operation covers and, optionally, which rows or which columns; the
 * constructors set at most one of the two, and a scope with neither covers the whole sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{   
    public class SheetScope
    {
        public IEnumerable<int> Rows { get; }

        public bool HasRows => Rows?.Any() == true;

        public IEnumerable<int> Columns { get; }

        public bool HasColumns => Columns?.Any() == true;

        public Guid SheetId { get; }

        /// <summary>
        /// An empty but non-null index list still counts as partial; HasRows and HasColumns also
        /// require items.
        /// </summary>
        public bool IsPartialScope => Rows != null || Columns != null;

        public bool IsUserInvokedDynamicExpansion { get; set; }

        public SheetScope(Guid sheetId, IEnumerable<int> indexes, bool isRowScope)
            : this(sheetId)
        {
            if (isRowScope)
            {
                Rows = indexes;
            }
            else
            {
                Columns = indexes;
            }
        }

        public SheetScope(Guid sheetId)
        {
            SheetId = sheetId;
        }
    }
}
