/*
 * Base for providers: a settable document data manager and design template, exception logging, and
 * activating a region by key.
 */
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;

namespace Jalvono.MAX.Crossfire.Presenters.Base.Interfaces {
    public interface IBaseProvider {
        IDocumentDataManager DocumentDataMgr { get; set; }

        IDesignTemplate DesignTemplate { get; set; }

        void LogException( System.Exception exception );

        void ActivateRegion( IRegionKey key );
    }
}
