using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents a Sheet scope. Can be used to only update a certain rows or columns in the sheet.
    /// </summary>
    public class SheetScope
    {
        /// <summary>
        /// Only update specific rows.
        /// </summary>
        public IEnumerable<int> Rows { get; }

        /// <summary>
        /// Whether rows are filled.
        /// </summary>
        public bool HasRows => this.Rows?.Any() == true;

        /// <summary>
        /// Only update specific columns.
        /// </summary>
        public IEnumerable<int> Columns { get; }

        /// <summary>
        /// Whether columns are filled.
        /// </summary>
        public bool HasColumns => this.Columns?.Any() == true;

        /// <summary>
        /// The sheet being updated.
        /// </summary>
        public Guid SheetId { get; }

        /// <summary>
        /// Whether we have partial scope.
        /// </summary>
        public bool IsPartialScope => this.Rows != null || this.Columns != null;

        /// <summary>
        /// Whether scope is triggered by a user.
        /// </summary>
        public bool IsUserInvokedDynamicExpansion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetScope" /> class.
        /// </summary>
        /// <param name="sheetId">The containing sheet Id.</param>
        /// <param name="indexes">The rows/columns to be updated.</param>
        /// <param name="isRowScope">Whether rows are passed or columns are passed.</param>
        public SheetScope(Guid sheetId, IEnumerable<int> indexes, bool isRowScope)
            : this(sheetId)
        {
            // Only one of Rows or Columns is ever set; the other stays null. The sequence is kept
            // as is and not copied, so a lazy source is enumerated again on each use.
            if (isRowScope)
            {
                this.Rows = indexes;
            }
            else
            {
                this.Columns = indexes;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetScope" /> class.
        /// </summary>
        /// <param name="sheetId">The containing sheet Id.</param>
        public SheetScope(Guid sheetId)
        {
            this.SheetId = sheetId;
        }
    }
}
