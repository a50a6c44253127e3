/*
 * Holds a user's pivot choice as an immutable value: the row element, the element type for
 * columns, a hierarchy type and an expand depth.
 */
using System;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CoordinatePivotUserSelection
    {
        public ReportElementIdentity RowElement { get; }
        public ReportElementType ColumnElementType { get; }
        public HierarchyType HierarchyType { get; }
        public int ExpandDepth { get; }

        public CoordinatePivotUserSelection(ReportElementIdentity rowElement, ReportElementType columnElementType, HierarchyType hierarchyType, int expandDepth)
        {
            RowElement = rowElement ?? throw new ArgumentNullException(nameof(rowElement));
            ColumnElementType = columnElementType ?? throw new ArgumentNullException(nameof(columnElementType));
            // Hierarchy type and depth are stored unchecked, so any depth, including zero or a
            // negative number, passes through as given.
            HierarchyType = hierarchyType;
            ExpandDepth = expandDepth;
        }
    }
}
