/*
 * Contract for actions that expose a sequence of apply results.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public interface IApplyAction
    {
        IEnumerable<ApplyResultInfo> Result { get; }
    }
}
