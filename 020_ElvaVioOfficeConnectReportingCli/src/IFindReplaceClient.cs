/*
 * Opens a modeless find/replace dialog per workbook identity in a view mode, optionally given
 * element identities to find; closing and visibility come from the base.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IFindReplaceClient : IModelessDialogClient
    {
        void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode);
        void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode, IEnumerable<ReportElementIdentity> elementIdentitiesToFind);
    }
}
