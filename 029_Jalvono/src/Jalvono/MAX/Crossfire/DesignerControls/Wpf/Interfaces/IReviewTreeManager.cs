/*
 * Looks up linked folio info for a block id, and the string id of the linked item under the
 * current selection.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;

using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Interfaces {
    public interface IReviewTreeManager {
        LinkedFolioInfo GetLinkedFolioInfo( DocumentContainerIdentity documentContainerIdentity, string blockId );
        string GetSelectedLinkedStringId( DocumentContainerIdentity documentContainerId, INoteTagger noteTagger );
    }
}
