using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;
using Jalvono.MAX.Client.SessionManager;
using ElvaVio.Common;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
    /// <summary>
    /// This class is a concrete implementation of the base data provider.
    /// </summary>
    public class BaseProvider : IBaseProvider
    {
        /// <summary>
        /// This returns object that can be use to update document. Presenter interface to data model.
        /// </summary>
        public IDocumentDataManager DocumentDataMgr
        {
            get
            {
                // Falls back to the shared manager if a caller assigned null, so the getter never
                // returns null unless the singleton itself is null.
                if (docDataMgr == null)
                {
                    docDataMgr = DocumentDataManager.TheMgr;
                }
                return docDataMgr;
            }
            set
            {
                docDataMgr = value;
            }
        }
        private IDocumentDataManager docDataMgr = DocumentDataManager.TheMgr;

        /// <summary>
        /// Will let you interact with the document.
        /// </summary>
        public IDesignTemplate DesignTemplate
        {
            get
            {
                if (designTemplate == null)
                {
                    // Re-reads the shared design template when unset, picking up a template that
                    // was null when this provider was created.
                    designTemplate = DocumentData.MyDesignTemplate;
                }
                return designTemplate;
            }
            set
            {
                designTemplate = value;
            }
        }
        private IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;

        /// <summary>
        /// Session management is used for getting connection information and user information.
        /// </summary>
        public ISessionManager SessionManager
        {
            get
            {
                if (sessionManager == null)
                {
                    // A null assignment is replaced by the session singleton on the next read,
                    // keeping the getter non-null.
                    sessionManager = SessionMgr.TheMgr;
                }
                return sessionManager;
            }
            set
            {
                sessionManager = value;
            }
        }
        private ISessionManager sessionManager = SessionMgr.TheMgr;

        /// <summary>
        /// Central way to log exceptions.
        /// </summary>
        public virtual void LogException(System.Exception exception)
        {
            Logger.LogException(exception);
        }

        /// <summary>
        /// Activate the region identified by the supplied IRegionKey
        /// </summary>
        public void ActivateRegion(IRegionKey regionKey)
        {
            // A null key is logged as a warning and ignored rather than thrown, so activation
            // requests never fail the caller.
            if (regionKey == null)
            {
                Logger.WriteWarning("A null IRegionKey can not be used by ActivateRegion");
                return;
            }

            // Checked in order: sheet-only keys win over noteblock keys, and only keys that are
            // neither select a single cell.
            if (regionKey.IsSheetOnly)
            {
                DesignTemplate.ActivateSheet(regionKey.SheetName);
                return;
            }

            if (regionKey.IsNoteblockRegion)
            {
                DesignTemplate.Activate(regionKey.SheetName, regionKey.MyBlockKey as DetailBlockKey);
                return;
            }

            // The start and end of the selection are the same address, so a single cell is
            // activated.
            var rangeSelectionInfo = new RangeSelectionInfo(regionKey.MyCellAddress, regionKey.MyCellAddress, null);
            DesignTemplate.Activate(regionKey.SheetName, rangeSelectionInfo);
        }
    }
}
