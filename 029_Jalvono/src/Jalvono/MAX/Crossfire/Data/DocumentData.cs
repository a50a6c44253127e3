using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.Data.Document;
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace Jalvono.MAX.Crossfire.Data
{

    #region DocumentData
    /// <summary>
    /// XmlSerializer maps stored documents by these short names ("DD", "FP"). Renaming one changes
    /// the stored format, and existing documents would no longer map.
    /// </summary>
    [Serializable]
    [XmlRoot("DD")]
    public abstract class DocumentData : BaseFolio
    {
        #region Public Properties
        /// <summary>
        /// The FolioProperties that contain the actual information
        /// about this DocumentData folio
        /// </summary>
        [XmlElement("FP")]
        public override FolioProperties MyFolioProperties {
            get {
                return base.MyFolioProperties;
            }
            set {
                base.MyFolioProperties = value;
            }
        }

        /// <summary>
        /// Not serialized, so a freshly deserialized instance starts with a new empty FolioResult.
        /// </summary>
        [XmlIgnore]
        public override FolioResult FolioResultData { get; set; } = new FolioResult();
        #endregion

        #region Members
        #endregion

        #region Constructor

        /////
        /////default constructor that makes this folio and empty
        /////DocumentData folio
        /////
        protected DocumentData()
        {
            MyNuggetInfo.MyObjectType = ObjectType.DynamicFolio;
        }

        #endregion

        #region DesignTemplate

        public IDesignTemplate DesignTemplate => MyDesignTemplate;

        /// <summary>
        /// Static, so one template is shared by every DocumentData in the process. The instance
        /// property and ClearReportDefinition both read it.
        /// </summary>
        public static IDesignTemplate MyDesignTemplate;
        #endregion

        #region Serialization
        public string GetXmlString()
        {
            return Utilities.XmlSerializeObjectToString(this);
        }
        #endregion

        #region Clone

        public override object Clone()
        {
            // Cloning a DocumentData always throws ApplicationException.
            throw new ApplicationException("Unable to clone");
        }

        #endregion Clone
        public string ActiveDesignTemplateSheetName { get; set; } = string.Empty;
        public int CurrentVersion { get; set; }
        public int CurrentRevision { get; set; }

        /// <summary>
        /// Clears the report definition content for the passed locations on the passed sheet.
        /// </summary>
        /// <returns>"Locations" that represent cell-level or sheet-level content that can be deleted, such as Blocks, Charts, and Images, etc. 
        /// If "deleteCellsForRowCol" == false and the user has taken an action that specifies entire Row(s) or Column(s), 
        /// then the Locations returned ONLY represent the cell-level or sheet-level content that should be deleted, and do not represent the Row(s) or Column(s) content that the user is requesting be deleted.  
        /// For instance, perhaps the user wants all labels deleted for a certain Row or Column, perhaps as part of a GLOBAL operation to delete all labels on all sheets.  
        /// If that case, we want ALL Labels cleared, but we don't want the Row or Column content itself deleted, for example, the row/column may contain Links with AuditInfo. </returns>
        public static IEnumerable<Location> ClearReportDefinition(WorksheetInfo sheet, IEnumerable<Location> locations, bool delete, bool deleteCellsForRowCol, bool isLabelSuppressionOnly)
        {
            if (sheet == null) { throw new ArgumentNullException("sheet"); }
            // A null or empty set of locations returns nothing and changes nothing, even when
            // delete is true.
            if (locations.IsNullOrEmpty()) { return Enumerable.Empty<Location>(); }

            // Collects the selections to clear in the design template, all on this sheet.
            var updateRegion = new TemplateRegion() {SheetName = sheet.Name};

            var columns = new List<int>();
            var rows = new List<int>();

            var locationsWithCellsToClear = new HashSet<CellAddress>();
            
            foreach(var location in locations)
            {
                var cellAddress = LocationHelper.GetCellAddress(location);

                //deleting specific rows and columns
                if (cellAddress.Column == 0)
                {
                    // Column 0 marks an entire row. A location with both row and column 0 is taken
                    // as a row.
                    rows.Add(cellAddress.Row);
                    continue;
                }

                if (cellAddress.Row == 0)
                {
                    // Row 0 (with a nonzero column) marks an entire column.
                    columns.Add(cellAddress.Column);
                    continue;
                }
                
                locationsWithCellsToClear.Add(cellAddress);
                updateRegion.MyRegions.Add(new SelectionInfo(cellAddress));
            }

            // The result starts with every passed location, including whole-row and whole-column
            // ones. The individual cells found in those rows and columns are appended after them.
            var locationsToDelete = new List<Location>(locations);

            var cellsCleared = new HashSet<CellAddress>();

            foreach(var cell in sheet.GetSpreadsheetCells(rows, columns))
            {
                var cellAddress = LocationHelper.GetCellAddress(cell.Location);
                // When false, cells in the requested rows and columns are only flagged dirty and
                // recorded in cellsCleared. They are neither deleted nor re-marked later.
                if (deleteCellsForRowCol == false)
                {
                    //normally, when a user has requested entire rows/columns be cleared, we delete the entire row/column, which includes all cells.  If deleteCellsForRowCol == 
                    //is false, we have some other reason for not wanting to delete the entire row/column.  This is most commonly for when the user has initiated a GLOBAL delete at the 
                    //Library Objects -> Labels menu.  In that case, we just want to delete ALL labels, but the user doesn't want the entire Row, Column, Links, AuditInfo, KPI's, 
                    //Formulas, etc.  deleted. 
                    cell.MyNuggetFolioCache.IsDesignDirty = true;
                    cellsCleared.Add(cellAddress);
                    continue;
                }
  
                
                locationsToDelete.Add(cell.Location);
                locationsWithCellsToClear.Add(cellAddress);
            }

            if (rows.Count > 0 || columns.Count > 0)
            {
                //selecting entire rows
                foreach(var row in rows)
                {
                    foreach(var column in sheet.SpreadsheetColumnDataList)
                    {
                        //if we're deleting entire rows, we don't want anymore selection under the cells that we are already clearing data
                        if (cellsCleared.Contains(new CellAddress(row, column.MyNuggetFolioCache.Column)))
                        { continue; }
                        if (isLabelSuppressionOnly) continue;
                        updateRegion.MyRegions.Add(new SelectionInfo(row, column.MyNuggetFolioCache.Column));
                    }
                }

                //selecting entire columns
                foreach (var column in columns)
                {
                    foreach(var row in sheet.SpreadsheetRowDataList)
                    {
                        //if we're deleting entire columns, we don't want anymore selections under the cells that we are already clearing data
                        if (cellsCleared.Contains(new CellAddress(row.MyNuggetFolioCache.Row, column)))
                        { continue; }

                        updateRegion.MyRegions.Add(new SelectionInfo(row.MyNuggetFolioCache.Row, column));
                    }
                }
            }

            // Cells flagged dirty above stay flagged even though nothing is deleted and an empty
            // result is returned.
            if (delete == false)
            {
                return Enumerable.Empty<Location>();
            }

            // Order matters: data is deleted first, then the affected rows and columns are marked
            // dirty, then the template region is cleared.
            sheet.DeleteSpreadsheetData(locationsToDelete);

            //the cells that are no longer valid need to be marked as Dirty so that the Design gets updated
            foreach(var cell in sheet.GetSpreadsheetRowsAndColumns(locationsWithCellsToClear))
            {
                cell.IsDesignDirty = true;
            }

            // MyDesignTemplate must be set before calling with delete true, or this throws
            // NullReferenceException.
            MyDesignTemplate.ClearValue(updateRegion);
            
            return locationsToDelete;
        }

        public abstract void PrepareDocumentForSerialization();

        public abstract bool IsLatestVersion { get; }

        public abstract ClientDesignSheetInfo GetActiveDesignSheetInfo();

    }
    #endregion
    #region DocumentDataHeader
    [Serializable]
    [XmlRoot("DDH")]
    public class DocumentDataHeader
    {
        #region Private Member variables

        /// <summary>
        /// Null until assigned. Because of the XmlElement attribute, each item is written as a
        /// repeated DOI element with no wrapping element.
        /// </summary>
        private DocumentObjectInfo[] dependentObjectInfos;

        #endregion
        #region Public Properties
        [XmlElement("DOI")]
        public DocumentObjectInfo[] DependentObjectInfos
        {
            get { return dependentObjectInfos; }
            set { dependentObjectInfos = value; }
        }
        #endregion
        #region DocumentObjectInfo
        [Serializable]
        [XmlRoot("DDHOI")]
        public class DocumentObjectInfo: IComparable<DocumentObjectInfo>
        {
            #region Private Member variables

            private string name;
            private ObjectKey objectKey;
            private int alternateId;
            #endregion
            #region Public Properties
            [XmlElement("N")]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            [XmlElement("K")]
            public ObjectKey Key
            {
                get { return objectKey; }
                set { objectKey = value; }
            }

            [XmlElement("AI")]
            public int AlternateId
            {
                get { return alternateId; }
                set { alternateId = value; }
            }
            #endregion
            #region compareTo
            /// <summary>
            /// This will compare other document object infos with this one
            /// and return the result of doing that compare, which
            /// first compares the keys, and if those are the same
            /// compares the alternate ids
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public int CompareTo(DocumentObjectInfo other)
            {
                // Orders by key, then by AlternateId. A null other throws NullReferenceException.
                int compareResult = this.objectKey.CompareTo(other.objectKey);

                if( compareResult != 0 )
                    return compareResult;
                else
                    return this.alternateId.CompareTo(other.alternateId);
            }
            #endregion
        }
        #endregion
    }
    #endregion

    #region ContenSectionEnumerableExtensions

    public static class ContenSectionEnumerableExtensions
    {
        #region GetSectionById

        public static ContentSection GetSectionById(this IEnumerable<ContentSection> sections, Guid sectionId)
        {
            // Returns the first section with a matching RecId, or null when none matches. A null
            // sequence throws ArgumentNullException.
            return sections.FirstOrDefault(y => y.RecId == sectionId);
        }
        #endregion
    }
    #endregion

    #region TaggingListFilter

    public class TaggingListFilter
    {
        protected bool filterByBlockIds;
        protected List<string> orderedBlockIds = new List<string>();

        public TaggingListFilter()
        {
            IncludeSectionInfo = false;
            IsSectionBasedFilter = false;
            SectionId = string.Empty;
            filterByBlockIds = false;
            IncludeLinkingOnly = false;
            ContentSetions = null;
        }
        public List<string> OrderedBlockIds
        {
            get { return orderedBlockIds; }
            set
            {
                // Assigning any list, even an empty one, turns block-id filtering on. Null resets
                // to an empty list and turns it off.
                if (value != null)
                {
                    orderedBlockIds = value;
                    filterByBlockIds = true;
                }
                else
                {
                    orderedBlockIds = new List<string>();
                    filterByBlockIds = false;
                }
            }
        }

        public bool FilterByBlockIds
        {
            // Also true whenever the list has entries, so setting this false has no effect while
            // ids are present.
            get { return filterByBlockIds || (orderedBlockIds != null && orderedBlockIds.Count > 0); }
            set { filterByBlockIds = value; }
        }

        public bool IncludeSectionInfo { get; set; }
        public bool IsSectionBasedFilter { get; set; }
        public string SectionId { get; set; }
        public bool IncludeLinkingOnly { get; set; }
        public List<ContentSection> ContentSetions { get; set; }
    }
    #endregion

    #region LinkUpdateInfo
    /// <summary>
    /// Disposing releases only AsposeWorkbook. With no workbook set, Dispose does nothing.
    /// </summary>
    public sealed class LinkUpdateInfo : IDisposable
    {
        #region Source Link

        public LinkedFolioInfo MySourceLinkInfo { get; set; }
        #endregion

        #region SourceLinkSectionNotCheckedOut

        public class LinksNotCheckedOut
        {
            public Guid SourceLinkId;
            public Guid BlockId;
        }

        public List<LinksNotCheckedOut> SourceLinksSectionNotCheckedOut = new List<LinksNotCheckedOut>();
        #endregion

        #region Link Status

        public class LinkStatusDetail
        {
            public Guid SourceLinkId;
            public Guid DestinationLinkId;

            public Status MyStatus;
            public DateTime DateLastUpdated;
            public string Message;
        }

        public enum Status
        {
            Pending,
            Success,
            Failure
        }

        public List<LinkStatusDetail> MyLinkStatusDetails = new List<LinkStatusDetail>();
        #endregion

        #region Folio Objects

        public Workbook AsposeWorkbook { get; set; }
        #endregion

        #region File Names
        public string MyLocalExcelFileName { get; set; }
        public string MyLocalWordFileName { get; set; }
        #endregion

        #region Misc

        /// <summary>
        /// Null when no source link is set.
        /// </summary>
        public LibraryObjectHeader MyHeader => MySourceLinkInfo?.MyHeader;
        public bool IsValid { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Builds one entry per link, each holding its own clone of the link info. A null list
        /// throws NullReferenceException.
        /// </summary>
        public static List<LinkUpdateInfo> BuildStatusInfo(List<LinkedFolioInfo> links)
        {
            var statusList = new List<LinkUpdateInfo>();
            foreach (var linkInfo in links)
            {
                
                
                using (var linkStatus = new LinkUpdateInfo())
                {
                    linkStatus.MySourceLinkInfo = linkInfo.Clone() as LinkedFolioInfo;
                        statusList.Add(linkStatus);

                }
            }

            return statusList;
        }
        #endregion
        #region IDisposable Support
        public void Dispose()
        {
            this.AsposeWorkbook?.Dispose();
        }

        #endregion
    }
    #endregion

    #region WordTableChanges

    [Serializable]
    public class WordTableChanges
    {
        public List<int> RowsToDelete = new List<int>();
        public List<int> ColsToDelete = new List<int>();
        public List<int> RowsToAdd = new List<int>();
        public List<int> ColsToAdd = new List<int>();


        /// <summary>
        /// A null list counts as empty.
        /// </summary>
        public bool Any()
        {
            if ((RowsToDelete != null && RowsToDelete.Any()) || (ColsToDelete != null && ColsToDelete.Any()) ||
                (ColsToAdd != null && ColsToAdd.Any()) || (RowsToAdd != null && RowsToAdd.Any()))
            {
                return true;
            }

            return false;
        }
    }
    #endregion
    #region MyWorkspace

    /// <summary>
    /// This class is used to keep track of user preferences THAT OUR ADD-IN
    /// cares about, such as round to and last program ID/Account
    /// </summary>
    [Serializable]
    public class MyWorkspace
    {
        #region Public Properties
        public SystemPreferences MySystemPreferences
        {
            get { return mySystemPreferences; }
            set { mySystemPreferences = value; }
        }
        #endregion

        #region Private Member variables
        private SystemPreferences mySystemPreferences = new SystemPreferences();
        #endregion
    }
    #endregion

    #region SystemPreferences

    [Serializable]
    public class SystemPreferences
    {
        #region Local Properties
        public RoundTo MyRoundTo1
        {
            get { return myRoundTo; }
            set { myRoundTo = value; }
        }
        #endregion

        #region Data cache lookup options

        /// <summary>
        /// By default, each data element has a property that specifies if "No Data" (general a value is missing from the data element for a certain period), should display "0" or a "Default Block Text"
        /// An override of "0" or "Default Block Text" can be specified at the Column, Row, and Layout levels.  
        /// If the User want overrides us to take precedence across all columns, rows, and layouts, he/she can specify "0" or "Default Block Text" here.
        /// </summary>
        public bool DisplayZeroForNoDataDefault { get; set; } = true;

        /// <summary>
        /// If the user wants "Default Block Text" at the global level, he can specify the global text here.
        /// </summary>
        public string DefaultBlockText
        {
            get { return defaultBlockText; }
            set { defaultBlockText = value; }
        }

        #endregion

        #region Private Field Member variables
        /// <summary>
        /// A new instance rounds to thousands and shows "n/a" as the default block text.
        /// </summary>
        private RoundTo myRoundTo = RoundTo.Thousands;
        private bool isSuppressionMode = false;
        private string defaultBlockText = "n/a";
        #endregion

        private string defaultLocalLibraryDirectory = String.Empty;

        private ColorPreferences myColorPreferences = new ColorPreferences();

        private FormProperty myLabelDefinitionFormProperties = new FormProperty();

        public MessagesSettings MessagesSettings { get; set; } = new MessagesSettings(true, true, true);

        #region Constants
        public const int DefaultTaskPaneWidth = 320;
        #endregion

        #region Private Field Member variables
        private int crossfirePanelHeight = 0;
        private int crossfirePanelWidth = 0;
        private int crossfirePanelDockPosition = 0;
        #endregion

        #region public properties related to user preferences

        public string DefaultLocalLibraryDirectory
        {
            get { return defaultLocalLibraryDirectory; }
            set { defaultLocalLibraryDirectory = value; }
        }

        public ColorPreferences MyColorPreferences
        {
            get { return myColorPreferences; }
            set { myColorPreferences = value; }
        }

        public FormProperty MyLabelDefinitionFormProperties
        {
            get { return myLabelDefinitionFormProperties; }
            set { myLabelDefinitionFormProperties = value; }
        }

        public bool IsSuppressionMode
        {
            get { return isSuppressionMode; }
            set { isSuppressionMode = value; }
        }

        /// <summary>
        /// Zero means unset. The getter and the setter both replace 0 with 520, so this never reads
        /// 0. Negative values are stored as given.
        /// </summary>
        public int CrossfirePanelHeight
        {
            get
            {
                if (crossfirePanelHeight == 0)
                {
                    crossfirePanelHeight = 520; // This is the default
                }

                return crossfirePanelHeight;
            }
            set
            {
                if (value == 0)
                {
                    crossfirePanelHeight = 520; // This is the default
                }
                else
                {
                    crossfirePanelHeight = value;
                }
            }
        }

        public int CrossfirePanelWidth
        {
            get
            {
                return crossfirePanelWidth;
            }
            set
            {
                // Assigning 0 stores DefaultTaskPaneWidth (320) instead.
                if (value == 0)
                {
                    crossfirePanelWidth = SystemPreferences.DefaultTaskPaneWidth;
                }
                else
                {
                    crossfirePanelWidth = value;
                }
            }
        }

        public int CrossfirePanelDockPosition
        {
            get { return crossfirePanelDockPosition; }
            set { crossfirePanelDockPosition = value; }
        }

        
        #endregion
    }
    #endregion

    #region FormProperty

    [Serializable]
    public class FormProperty

    {
        public System.Drawing.Size formSize = System.Drawing.Size.Empty;
        public System.Drawing.Point formLocation = System.Drawing.Point.Empty;
        public bool maximized = false;
    }
    #endregion

    #region ColorPreferences

    [Serializable]
    public class ColorPreferences : ICloneable
    {
        #region Default Constructor

        public ColorPreferences()
        {
            //do nothing
        }
        #endregion

        #region Copy Constructor
        /// <summary>
        /// A null copy throws NullReferenceException.
        /// </summary>
        public ColorPreferences(ColorPreferences copy)
        {
            this.excelMetaDataColor = copy.excelMetaDataColor;
            this.excelLabelColor = copy.excelLabelColor;
        }
        #endregion

        #region Color Properties

        private int excelMetaDataColor = 37;
        private int excelLabelColor = 4;

        /// <summary>
        /// The int colours have two property pairs over the same fields. Code uses the XmlIgnore
        /// pair, while XmlSerializer writes the Xml-suffixed pair, so renaming the Xml-suffixed
        /// properties changes the stored element names.
        /// </summary>
        [XmlIgnore]
        public int ExcelMetaDataColor
        {
            get { return excelMetaDataColor; }
            set { excelMetaDataColor = value; }
        }

        public int ExcelMetaDataColorXml
        {
            get { return excelMetaDataColor; }
            set { excelMetaDataColor = value; }
        }

        [XmlIgnore]
        public int ExcelLabelColor
        {
            get { return excelLabelColor; }
            set { excelLabelColor = value; }
        }

        public int ExcelLabelColorXml
        {
            get { return excelLabelColor; }
            set { excelLabelColor = value; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a new instance carrying both colour values.
        /// </summary>
        public object Clone()
        {
            return new ColorPreferences(this);
        }

        #endregion
    }
    #endregion
}
