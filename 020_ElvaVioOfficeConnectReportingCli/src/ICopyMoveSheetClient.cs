/*
 * Shows the copy or move sheet dialog, using the given application data storage, and returns the
 * dialog's result.
 */
#region Using directives

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICopyMoveSheetClient
    {
        CopyMoveSheetDialogResult ShowDialog(IApplicationDataStorage applicationDataStorage);
    }

}
