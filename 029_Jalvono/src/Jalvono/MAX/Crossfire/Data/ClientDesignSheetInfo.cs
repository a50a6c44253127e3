using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// A design sheet of the open document: the stored sheet settings together with the design
    /// template that shows the sheet, its design mode display and its change state.
    /// </summary>
    [Serializable]
    [XmlRoot("ClientDesignSheetInfo")]
    public abstract class ClientDesignSheetInfo : BaseDesignSheetInfo, IReportSheet
    {
        protected ClientDesignSheetInfo()
        {
        }

        protected ClientDesignSheetInfo(string name)
            : base(name)
        {
        }

        protected ClientDesignSheetInfo(Guid sheetKey)
            : base(sheetKey)
        {
        }

        protected ClientDesignSheetInfo(DesignSheetInfo serverSheet)
            : base(serverSheet)
        {
            foreach (NuggetFolioCache nugget in serverSheet.Nuggets.Where(n => n != null))
            {
                this.AddPart(nugget);
            }
        }

        /// <summary>
        /// The design template that shows the document.
        /// </summary>
        [XmlIgnore]
        public IDesignTemplate DesignTemplate => DocumentData.MyDesignTemplate;

        /// <summary>
        /// True when a change concerns the sheet as a whole rather than one nugget.
        /// </summary>
        [XmlIgnore]
        public bool IsFolioLevelDirty { get; set; }

        public bool TaggingCrossTracksOn { get; set; }

        public bool AnalyticsCrossTracksOn { get; set; }

        /// <summary>
        /// The results shown on the sheet in design mode.
        /// </summary>
        [XmlIgnore]
        public DesignModeCollections<DesignDisplayBase> DesignModeResults { get; set; } = new DesignModeCollections<DesignDisplayBase>();

        /// <summary>
        /// The formats the cells had before design mode changed them.
        /// </summary>
        [XmlIgnore]
        public DesignModeCollections<ExcelFormat> DesignModeOrigFormats { get; set; } = new DesignModeCollections<ExcelFormat>();

        public override IEnumerable<NuggetFolioCache> Nuggets => Enumerable.Empty<NuggetFolioCache>();

        /// <summary>
        /// The nuggets that belong to the sheet as a whole.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<NuggetFolioCache> SheetNuggets => Enumerable.Empty<NuggetFolioCache>();

        [XmlIgnore]
        public IEnumerable<IReportPart> ReportParts => this.Nuggets.Where(n => n != null);

        public override bool DeleteNugget(NuggetFolioCache nugget)
        {
            return false;
        }

        public virtual NuggetFolioCache GetNugget(Location location)
        {
            return null;
        }

        public virtual NuggetFolioCache GetRowNugget(int row)
        {
            return null;
        }

        public virtual NuggetFolioCache GetColumnNugget(int column)
        {
            return null;
        }

        public virtual NuggetFolioCache GetCellNugget(CellAddress cell)
        {
            return null;
        }

        public virtual IEnumerable<NuggetFolioCache> GetSortedNuggets()
        {
            return this.Nuggets;
        }

        public virtual bool TryGetNFC(IRegionKey key, out NuggetFolioCache nfc)
        {
            nfc = null;
            return false;
        }

        /// <summary>
        /// Returns the first row that holds metadata, or -1 when no row does.
        /// </summary>
        public virtual int GetFirstRowWithMetaData()
        {
            return -1;
        }

        /// <summary>
        /// Drops what the sheet has cached from its nuggets.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public virtual void ClearParts()
        {
        }

        public virtual void AddPart(IReportPart reportPart)
        {
            throw new NotSupportedException("The sheet holds no report parts.");
        }

        /// <summary>
        /// Adds the tagging of the sheet that links to other documents to taggingInfoItems.
        /// </summary>
        public virtual void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
        {
        }

        protected virtual bool HasChanges()
        {
            return false;
        }

        protected virtual void SetDirtyStatus(bool isDirty)
        {
        }
    }
}
