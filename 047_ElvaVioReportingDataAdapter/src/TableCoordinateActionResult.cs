/*
 * Wraps a DetailTable as a Table-type coordinate action result, with constructor chains that mark
 * success or failure.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class TableCoordinateActionResult : CoordinateActionResult<DetailTable>
    {
        public TableCoordinateActionResult(DetailTable tableResult, bool success) : base(tableResult, success) { }

        public override CoordinateActionResultType ResultType => CoordinateActionResultType.Table;

        /// <summary>
        /// Only the string constructors set this, so it stays null when a table is passed in.
        /// </summary>
        public string UndefinedTableInfo { get; }

        /// <summary>
        /// Chains through the one-string constructor, which gives a failed result with no table
        /// before the Critical message is added.
        /// </summary>
        public TableCoordinateActionResult(string errorMessage, string undefinedTableInfo) : this(undefinedTableInfo)
        {
            AddMessage(new ResultMessage(errorMessage, ResultMessageType.Critical));
        }

        public TableCoordinateActionResult(string undefinedTableInfo) : this(null, false)
        {
            UndefinedTableInfo = undefinedTableInfo;
        }

        public TableCoordinateActionResult(DetailTable tableResult) : this(tableResult, true) { }
    }
}
