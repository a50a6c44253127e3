/*
 * Writes a content section change into the document data manager and, when the change is a title
 * update, copies that section's stored name into the design template. The data manager comes from
 * the inherited BaseProvider property.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using System.Linq;

namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
    public class FolioProvider : BaseProvider, IFolioProvider
    {
        public void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data)
        {
            // When no content document exists for the container, nothing is written and no error
            // is raised.
            if (DocumentDataMgr.GetContentDocument(documentContainerId) != null)
            {
                DocumentDataMgr.UpdateContentSection(documentContainerId, data);
                // The match is case-insensitive, and Reason must not be null here.
                if (data.Reason.Equals("Update Title", System.StringComparison.OrdinalIgnoreCase))
                {
                    /* If we are updating the title, then we want to update the template
                     * So we will find that title in the document and set it
                     */
                    var title =
                        (from x in DocumentDataMgr.GetContentSections(documentContainerId)
                         where x.RecId == data.Id
                         select x.Name).DefaultIfEmpty(string.Empty).FirstOrDefault();
                    // The title is read back after the update, so the template gets the stored
                    // name. If no section matches the Id, an empty title is sent.
                    DocumentData.MyDesignTemplate.SetContentSectionTitle(data.Id, title);
                }
            }
        }
    }
}
