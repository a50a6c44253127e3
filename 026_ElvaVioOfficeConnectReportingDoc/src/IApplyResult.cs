/*
 * Exposes the outcome of applying an action as a readable sequence of ApplyResultInfo entries.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public interface IApplyResult
    {
        IEnumerable<ApplyResultInfo> Result { get; }
    }
}
