/*
 * Criteria targets; Row and Column share the ReportAxes axis index values.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal enum CriteriaType
    {
        Row = 0,
        Column = 1,
        Cell = 2
    }
}
