/*
 * Describes what a criterion matched: a whole row, a whole column, or one cell. Row and column
 * results are shared static instances, and only cell results carry a Cell.
 */
using ElvaVio.Planning.Client.CustomReportValues;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CriteriaResult
    {
        public static CriteriaResult Row = new CriteriaResult(CriteriaType.Row);

        public static CriteriaResult Column = new CriteriaResult(CriteriaType.Column);


        public CriteriaResult(Cell cell)
            : this(CriteriaType.Cell)
        {
            Cell = cell;
        }

        private CriteriaResult(CriteriaType type)
        {
            Type = type;
        }

        public Cell Cell { get; }

        public CriteriaType Type { get; }
   }
}
