/*
 * Holds a serializable Word report document backed by a single DocumentInfo sheet called
 * "Document". The XML array property always exposes exactly that one sheet, and on read keeps only
 * its first element. GetDocumentNoteblockInfo lazily creates the document's noteblock, and
 * GetAllLinkingInfos delegates to the sheet. GetReviewFilterLinkingInfo joins the folio's Word
 * destination links to their Excel source links to answer review filters for linked content.
 */
namespace Jalvono.MAX.Crossfire.Data.Document
{
    using Jalvono.MAX.Common.DataModel;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.Folio;
    using Jalvono.MAX.Common.Data.Linking;
    using Jalvono.MAX.Common.DataModel.ReviewersGuide;
    using Jalvono.MAX.Common.Data.DocumentContent;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("DD")]
    public class WordDocumentData : DocumentData
    {
        public const int LatestVersion = 14;
        public const int LatestRevision = 0;
        public const string DocumentSheetName = "Document";
        public const string DocumentNoteBlockName = "DocumentNoteBlock";

        public override bool IsLatestVersion
        {
            get
            {
                return CurrentVersion == LatestVersion && CurrentRevision >= 0;
            }
        }

        /// <summary>
        /// The one design sheet; kept out of XML, since it is written through DesignSheets.
        /// </summary>
        [XmlIgnore]
        public DocumentInfo LinkDocument { get; private set; }

        [XmlArrayItem("ClientDesignSheetInfo", typeof(DocumentInfo))]
        public DocumentInfo[] DesignSheets
        {
            get
            {
                // Always a one-element array, holding null if LinkDocument is null.
                return new DocumentInfo[] { LinkDocument };
            }

            set
            {
                // Later elements are dropped, and an empty array sets the sheet to null.
                this.LinkDocument = value.FirstOrDefault();
            }
        }

        /// <summary>
        /// Private, so Create is the only public way to build an instance; it always starts with a
        /// fresh sheet marked active.
        /// </summary>
        private WordDocumentData()
            : base()
        {
            CreateDocumentSheet();
            ActiveDesignTemplateSheetName = WordDocumentData.DocumentSheetName;
        }

        public void CreateDocumentSheet()
        {
            LinkDocument = new DocumentInfo();
        }

        public static WordDocumentData Create()
        {
            // Sets only the version; the revision is left as constructed.
            return new WordDocumentData() { CurrentVersion = WordDocumentData.LatestVersion };
        }

        public NoteblockInfo GetDocumentNoteblockInfo()
        {
            if (LinkDocument != null)
            {
                // A missing entry, or one that is not a NoteblockInfo, both lead to creating a new
                // noteblock.
                NoteblockInfo noteblockInfo = LinkDocument.Noteblocks.ContainsKey(DocumentNoteBlockName) ?
                    LinkDocument.Noteblocks[DocumentNoteBlockName] as NoteblockInfo : null;

                if (noteblockInfo == null)
                {
                    // The new noteblock gets the "Document" sheet name and is stored in the sheet,
                    // so later calls return it.
                    noteblockInfo = new NoteblockInfo() { SheetName = DocumentSheetName };
                    LinkDocument.Noteblocks[Jalvono.MAX.Common.Data.Folio.NoteblockInfo.Id] = noteblockInfo;
                }
                else if (String.IsNullOrEmpty(noteblockInfo.SheetName))
                {
                    // An existing noteblock with an empty sheet name is repaired in place.
                    noteblockInfo.SheetName = DocumentSheetName;
                }

                return noteblockInfo;
            }

            // Null only when no sheet exists.
            return null;
        }

        public void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
        {
            // Grab all Linking info from word document.
            this.LinkDocument.GetAllLinkingInfos(ref taggingInfoItems, taggingListFilter);
        }

        public override void PrepareDocumentForSerialization()
        {
            // Records the sheet's current name as its saved name before writing.
            LinkDocument.SavedName = LinkDocument.Name;
        }

        public override ClientDesignSheetInfo GetActiveDesignSheetInfo()
        {
            return LinkDocument;
        }

        /// <summary>
        /// Returns null unless the filter is LinkedAll, LinkedNarrative or LinkedTable; otherwise
        /// returns a list, possibly empty.
        /// </summary>
        public IList<ReviewFilterLinkedFolioInfo> GetReviewFilterLinkingInfo(FilterParameterPackage filterPackage)
        {
            IList<ReviewFilterLinkedFolioInfo> links = null;

            if (filterPackage != null)
            {
                if (filterPackage.PredefinedFilterType.HasValue &&
                    (filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedAll ||
                    filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedNarrative ||
                    filterPackage.PredefinedFilterType == PredefinedFilterType.LinkedTable))
                {
                    // Every source link is cast to SourceExcelLinkDetail, so any other link type
                    // throws here.
                    var excelLinksIds = this.MyFolioProperties.MyLinks.MyLinks.
                        SelectMany(s => s.SourceLinks).ToList().
                            ConvertAll(c => (SourceExcelLinkDetail)c).
                                Select(ss => new { ss.MyId, ss.IsTableLink, ss.MyRangeName }).OrderBy(o => o.MyId);

                    var wordLinkedBlockIds = this.MyFolioProperties.MyLinks.MyLinks.
                        SelectMany(s => s.DestinationLinks).ToList().
                            ConvertAll(c => (DestinationWordLinkDetail)c).
                                Select(ss =>
                        new { BlockId = ss.MyBlockId.ToString(), ss.MySourceLinkId }).OrderBy(o => o.MySourceLinkId);

                    // Inner join on source link id: Word blocks without a matching Excel link are
                    // dropped, and duplicate ids yield one row per match.
                    links = wordLinkedBlockIds.Join(excelLinksIds, d => d.MySourceLinkId, s => s.MyId,
                                      (d, s) => new ReviewFilterLinkedFolioInfo
                                      {
                                          DetailBlockId = d.BlockId,
                                          IsTableLink = s.IsTableLink,
                                          RangeName = s.MyRangeName
                                      }).ToList();

                    // LinkedNarrative keeps non-table links and LinkedTable keeps table links;
                    // e.g. a table link survives LinkedAll and LinkedTable but not
                    // LinkedNarrative.
                    switch (filterPackage.PredefinedFilterType)
                    {
                        case PredefinedFilterType.LinkedNarrative:
                            links = links.Where(w => !w.IsTableLink).ToList();
                            break;
                        case PredefinedFilterType.LinkedTable:
                            links = links.Where(w => w.IsTableLink).ToList();
                            break;
                        default:
                            break;
                    }

                    // Final order is by block id as a string.
                    links = links.OrderBy(o => o.DetailBlockId).ToList();
                }
            }

            return links;
        }
       
    }
}
