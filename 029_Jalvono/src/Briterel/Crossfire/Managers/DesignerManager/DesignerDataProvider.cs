using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;

namespace Briterel.Crossfire.Managers.DesignerManager
{
    /// <summary>
    /// Gives access to the folio provider and to the review data of the document data manager.
    /// </summary>
    public class DesignerDataProvider : IDesignerDataProvider
    {
        public IFolioProvider FolioProvider { get; } = new FolioProvider();

        public IReviewDataProvider ReviewDataProvider => DocumentDataManager.TheMgr;
    }
}
