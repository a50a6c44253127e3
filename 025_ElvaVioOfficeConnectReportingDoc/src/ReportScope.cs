using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The part of a document an operation applies to: all sheets, some sheets, or some rows or
    /// columns of one sheet.
    /// </summary>
    public class ReportScope
    {
        /// <summary>
        /// A scope of all sheets.
        /// </summary>
        public ReportScope()
        {
            this.SheetScopes = Enumerable.Empty<SheetScope>();
        }

        /// <summary>
        /// A scope of whole sheets.
        /// </summary>
        public ReportScope(IEnumerable<Guid> sheetIds)
            : this((sheetIds ?? throw new ArgumentNullException(nameof(sheetIds))).Select(id => new SheetScope(id)))
        {
        }

        /// <summary>
        /// A scope of some rows (<paramref name="isRowScope"/> true) or columns of one sheet.
        /// </summary>
        public ReportScope(Guid sheetId, IEnumerable<int> indexes, bool isRowScope)
            : this(new[] { new SheetScope(sheetId, indexes, isRowScope) })
        {
        }

        /// <summary>
        /// A scope of the given sheet scopes.
        /// </summary>
        public ReportScope(IEnumerable<SheetScope> sheetScopes)
        {
            this.SheetScopes = (sheetScopes ?? throw new ArgumentNullException(nameof(sheetScopes))).ToList();
            this.SheetIds = this.SheetScopes.Select(s => s.SheetId).ToList();
        }

        /// <summary>
        /// Gets the scopes of the sheets; empty for all sheets.
        /// </summary>
        public IEnumerable<SheetScope> SheetScopes { get; }

        /// <summary>
        /// Gets the ids of the sheets; null for all sheets.
        /// </summary>
        public IEnumerable<Guid> SheetIds { get; }

        /// <summary>
        /// Gets whether the scope is all sheets.
        /// </summary>
        public bool IsAllSheets => this.SheetIds == null;

        /// <summary>
        /// Gets the number of sheets; 0 for all sheets.
        /// </summary>
        public int SheetCount => this.SheetIds?.Count() ?? 0;

        /// <summary>
        /// Gets whether the scope is some rows or columns of one sheet.
        /// </summary>
        public bool IsPartialScope => this.SheetScopes.Any(s => s.IsPartialScope);

        /// <summary>
        /// Gets whether the scope holds rows of a sheet.
        /// </summary>
        public bool HasRows => this.SheetScopes.Any(s => s.HasRows);

        /// <summary>
        /// Gets whether the scope holds columns of a sheet.
        /// </summary>
        public bool HasColumns => this.SheetScopes.Any(s => s.HasColumns);

        /// <summary>
        /// Gets the rows of a partial scope; null when the scope has no rows.
        /// </summary>
        public IEnumerable<int> Rows => this.SheetScopes.FirstOrDefault(s => s.Rows != null)?.Rows;

        /// <summary>
        /// Gets the columns of a partial scope; null when the scope has no columns.
        /// </summary>
        public IEnumerable<int> Columns => this.SheetScopes.FirstOrDefault(s => s.Columns != null)?.Columns;
    }
}
