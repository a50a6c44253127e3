using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A nugget placed in a document: the tagging of one cell, row, column or sheet, with what the
    /// designer put there (data, a value or a label) and its design state.
    /// </summary>
    [Serializable]
    public class NuggetFolioCache : IReportPart, ICloneable
    {
        /// <summary>
        /// The kind of content the nugget holds.
        /// </summary>
        public enum DataType
        {
            None,
            Data,
            Value,
            Label,
            MetaData
        }

        private List<Location> dependentLocations = new List<Location>();

        public NuggetFolioCache()
        {
        }

        public NuggetFolioCache(Location location)
        {
            this.Location = location;
        }

        protected NuggetFolioCache(NuggetFolioCache copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.Id = copy.Id;
            this.Location = copy.Location;
            this.dependentLocations = new List<Location>(copy.dependentLocations);
            this.MyDataType = copy.MyDataType;
            this.IsDesignDirty = copy.IsDesignDirty;
            this.ExcelLinkId = copy.ExcelLinkId;
            this.MySuppressionAttributes = copy.MySuppressionAttributes?.Clone() as SuppressionAttributes;
            this.MyExcelValue = copy.MyExcelValue?.Clone() as ExcelValue;
            this.MyLabelSuppression = copy.MyLabelSuppression;
            this.MyCategoryNuggetContainer = copy.MyCategoryNuggetContainer;
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Where the nugget is placed.
        /// </summary>
        [XmlIgnore]
        public Location Location { get; private set; }

        [XmlIgnore]
        public IEnumerable<Location> DependentLocations => this.dependentLocations;

        /// <summary>
        /// The row of the nugget (0 for a column or sheet nugget).
        /// </summary>
        public virtual int Row => this.Location != null ? LocationHelper.GetCellAddress(this.Location).Row : 0;

        /// <summary>
        /// The column of the nugget (0 for a row or sheet nugget).
        /// </summary>
        public virtual int Column => this.Location != null ? LocationHelper.GetCellAddress(this.Location).Column : 0;

        public DataType MyDataType { get; set; }

        /// <summary>
        /// True when the nugget changed and its design display must be updated.
        /// </summary>
        [XmlIgnore]
        public bool IsDesignDirty { get; set; }

        /// <summary>
        /// The id of the spreadsheet row, column or range the nugget is linked to, if any.
        /// </summary>
        public string ExcelLinkId { get; set; }

        public SuppressionAttributes MySuppressionAttributes { get; set; }

        public ExcelValue MyExcelValue { get; set; }

        [XmlIgnore]
        public LabelSuppression MyLabelSuppression { get; set; }

        public bool HasLabelSuppression => this.MyLabelSuppression != null;

        /// <summary>
        /// The category the nugget's data comes from, when it holds categorized data.
        /// </summary>
        [XmlIgnore]
        public object MyCategoryNuggetContainer { get; set; }

        public void UpdateLocation(Location location)
        {
            this.Location = location;
        }

        public void UpdateDependentLocations(IEnumerable<Location> locations)
        {
            this.dependentLocations = locations?.ToList() ?? new List<Location>();
        }

        public virtual object Clone()
        {
            return new NuggetFolioCache(this);
        }
    }
}
