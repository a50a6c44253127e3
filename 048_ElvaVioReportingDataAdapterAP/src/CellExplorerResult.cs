/*
 * Cell explorer outcome built on UriCoordinateActionResult: either a URI, a bare success flag, or
 * a flag carrying the given message as a BadRequest result message.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Describes the result of a cell explorer operation.
    /// </summary>
    class CellExplorerResult : UriCoordinateActionResult
    {
        public CellExplorerResult(Uri uri)
            : base(uri)
        {
        }
        public CellExplorerResult(bool success)
            : base(success)
        {
        }
        public CellExplorerResult(bool success, string message) : this(success)
        {
            AddResultMessage(new ResultMessage(message, ResultMessageType.BadRequest));
        }
    }
}
