/*
 * Adds to the tree manager contract the element identities added to or removed from the selection
 * since creation; TreeManager fills both from its change sets.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public partial interface ITreeManager<T>
    {
        IEnumerable<ReportElementIdentity> AddedItems { get; }

        IEnumerable<ReportElementIdentity> RemovedItems { get; }
    }
}
