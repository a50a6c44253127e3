/*
 * Gives designer code one place to reach both the folio provider and the review data provider
 * through read-only properties.
 */
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;

namespace Briterel.Crossfire.Presenters.DesignerManager.Interfaces {
    public interface IDesignerDataProvider {
        IFolioProvider FolioProvider { get; }
        IReviewDataProvider ReviewDataProvider { get; }
    }
}
