/*
 * Extends the base provider with a content section update whose signature matches
 * IDocumentDataManager.UpdateContentSection.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;

using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;

namespace Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces {
    public interface IFolioProvider: IBaseProvider {
        void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data);
    }
}
