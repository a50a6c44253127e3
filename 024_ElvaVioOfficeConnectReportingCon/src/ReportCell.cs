using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// An object that represents data of particular cell for reporting.
    /// </summary>
    public class ReportCell
    {
        /// <summary>
        /// Gets the address of the cell.
        /// </summary>
        public CellAddress CellAddress { get; }

        /// <summary>
        /// Gets the <see cref="ReportCellType"/> for this cell address.
        /// </summary>
        public ReportCellType IntersectionType { get; }

        /// <summary>
        /// Gets a value indicating whether this cell has a <see cref="ContentReportPartDefinition"/>. This is applicable
        /// for report parts with type <see cref="PartDefinitionType.Criteria"/>.
        /// </summary>
        public bool HasReportDefinition { get; }

        /// <summary>
        /// Gets or sets the suppressions on row part of this report cell.
        /// </summary>
        public PartSuppressions RowSuppressions { get; internal set; }

        /// <summary>
        /// Gets or sets the suppressions on column part of this report cell.
        /// </summary>
        public PartSuppressions ColumnSuppressions { get; internal set; }

        /// <summary>
        /// Gets or sets the suppressions on cell part of this report cell.
        /// </summary>
        public PartSuppressions CellSuppressions { get; internal set; }

        /// <summary>
        /// Creates an instance of <see cref="ReportCell"/> class for a particular cell address without <see cref="ContentReportPartDefinition"/>.
        /// </summary>
        /// <param name="cellAddress">The address of the cell.</param>
        /// <param name="reportCellType">If the cell address represent either a criteria, a label, or None.</param>
        public ReportCell(CellAddress cellAddress, ReportCellType reportCellType)
        {
            // Rejects empty addresses first, so the zero-index check below only sees addresses
            // that hold a real row and column.
            if (cellAddress.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(cellAddress));
            }

            // A zero row or column index marks a whole-row or whole-column location, not a single
            // cell, so it can't stand for a report cell.
            if (cellAddress.Row == 0 || cellAddress.Column == 0)
            {
                throw new ArgumentException("Cell Address's row or column index can't be zero.", nameof(cellAddress));
            }

            // The type is stored as given, so callers may build a cell of type None even though
            // the provider never yields one.
            this.CellAddress = cellAddress;
            this.IntersectionType = reportCellType;
        }

        /// <summary>
        /// Creates an instance of <see cref="ReportCell"/> class for a particular cell address with a <see cref="ContentReportPartDefinition"/>.
        /// </summary>
        /// <param name="cellAddress">The address of the cell.</param>
        /// <param name="reportCellType">If the cell address represent either a criteria, a label, or None.</param>
        /// <param name="isCellLevelData">A true value indicates the cell has a <see cref="ContentReportPartDefinition"/>.</param>
        public ReportCell(CellAddress cellAddress, ReportCellType reportCellType, bool isCellLevelData)
            : this(cellAddress, reportCellType)
        {
            // False unless this overload is used, which the provider does only when a cell-level
            // part lies at the address.
            this.HasReportDefinition = isCellLevelData;
        }
    }
}
