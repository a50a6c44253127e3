/*
 * Holds a serializable Excel report document: worksheet design sheets, report criteria,
 * spreadsheet folio data and version stamps. Design sheets live in a
 * ClientDesignSheetInfoCollection that the XML array property replaces wholesale on set.
 * TryGetDesignSheet reports success only when there is no design template or its calculation is
 * automatic. GetActiveDesignSheetInfo builds on that lookup and may rewrite the active sheet name.
 */
namespace Jalvono.MAX.Crossfire.Data.Document
{
    using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
    using Jalvono.MAX.Client.DocumentInterface.Data;
    using Jalvono.MAX.Common.Data;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using ElvaVio.OfficeConnect.Common;

    [Serializable]
    [XmlRoot("DD")]
    public class ExcelDocumentData : DocumentData, IReportDocument, IVersionedDocument
    {
        public const int LatestVersion = 17;
        public const int LatestRevision = 0;

        public override bool IsLatestVersion
        {
            get
            {
                // Any non-negative revision counts as latest once the version equals 17.
                return CurrentVersion == LatestVersion && CurrentRevision >= 0;
            }
        }

        public string ContainerName => null;
       
        [XmlArrayItem("ClientDesignSheetInfo", typeof(WorksheetInfo))]
        public WorksheetInfo[] DesignSheets
        {
            get
            {
                // Returns a new array each time, so changing the array does not change the
                // collection.
                return this.designSheets.ToArray();
            }
            set
            {
                // A null value makes the List constructor throw before SetDirtyStatus-free
                // SetDesignSheets is even reached.
                this.SetDesignSheets(new List<WorksheetInfo>(value));
            }
        }

        private ClientDesignSheetInfoCollection designSheets = new ClientDesignSheetInfoCollection();

		public override ReportCriteria Criteria { get; set; }

		/// <summary>
		/// XmlSerializer calls this by naming convention, so Criteria is written only when it
		/// exists and has element sets.
		/// </summary>
		public bool ShouldSerializeCriteria() => Criteria?.HasElementSets ?? false;

		[XmlElement("NFD")]
        public SpreadsheetCellData FolioData { get; set; }

        public ExcelDocumentData()
            : base()
        {
            // Every new instance starts with folio data built around a nugget with SuppressLAL
            // suppression and mapped account info turned off.
            NuggetFolioCache nugget = new NuggetFolioCache()
            {
                MySuppressionAttributes = new SuppressionAttributes(DrillDownSuppressionTypes.SuppressLAL)
                {
                    UseMappedAccountInfo = AttributeValueType.No
                }
            };

            this.FolioData = new SpreadsheetCellData(nugget);
        }


        public static ExcelDocumentData Create()
        {
            // Only Create stamps the latest version; the bare constructor leaves version fields
            // for deserialization to fill.
            return new ExcelDocumentData()
            {
                CurrentVersion = ExcelDocumentData.LatestVersion,
                CurrentRevision = ExcelDocumentData.LatestRevision
            };
        }

        public void SetDesignSheets(List<WorksheetInfo> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            this.designSheets = new ClientDesignSheetInfoCollection(list);
        }
        
        public TemplateRegion GetSelectedTemplateRegion()
        {
            // Prefers the active sheet's template selection and falls back to the document-level
            // template when either is null.
            return GetActiveDesignSheetInfo()?.DesignTemplate?.GetSelectedTemplateRegion() ?? DesignTemplate?.GetSelectedTemplateRegion();
        }

        public override ClientDesignSheetInfo GetActiveDesignSheetInfo()
        {
            WorksheetInfo wsInfo;
            // The out value is returned even when the lookup reports false, e.g. a found sheet
            // while calculation is manual.
            if (this.TryGetDesignSheet(this.ActiveDesignTemplateSheetName, out wsInfo))
            {
                // When the found sheet's Name differs from the stored active name by
                // current-culture comparison, the active name is overwritten with it.
                if (MyDesignTemplate?.IsCalculationAutomatic != false &&
                    !this.ActiveDesignTemplateSheetName.Equals(wsInfo.Name, StringComparison.CurrentCulture))
                {
                    this.ActiveDesignTemplateSheetName = wsInfo.Name;
                }
            }
            return wsInfo;
        }

        public override void PrepareDocumentForSerialization()
        {
            // Copies each sheet's current Name into SavedName so the written file records the
            // present names.
            foreach (ClientDesignSheetInfo designSheet in this.DesignSheets)
            {
                designSheet.SavedName = designSheet.Name;
            }
        }

        public bool TryGetDesignSheet(string sheetName, out WorksheetInfo designSheet)
        {
            designSheet = null;
            // designSheet is set from the collection whether or not the method then returns true.
            designSheet = designSheets.Contains(sheetName) ? designSheets[sheetName] : null;
            return (MyDesignTemplate == null || MyDesignTemplate.IsCalculationAutomatic) && designSheet != null;
        }

        public void UpdateVersion()
        {
            CurrentVersion = LatestVersion;
            CurrentRevision = LatestRevision;
        }

        public ElvaVio.OfficeConnect.DocumentModel.Document UpgradedDocument { get; set; }

        public IEnumerable<IReportSheet> Sheets => DesignSheets;
    }
}
