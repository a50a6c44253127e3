using System;
using System.Collections.Generic;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    /// <summary>
    /// An object to abstract out the differences of the data tagging information
    /// Making it easier to manipulate across projects and configurations
    /// </summary>
    [Serializable]
    public class TaggingInfo
    {
        /// <summary>
        /// Backing field lets ElementId read as an empty string, never null, even after null is
        /// assigned.
        /// </summary>
        private string _elementId;

        #region PROPERTIES

        /// <summary>
        /// The unique id for the element data to be inlined with document
        /// </summary>
        public string MarkupId { get; set; }

        /// <summary>
        /// The element identifier to report the new value for
        /// </summary>
        public string ElementId { get { return _elementId ?? string.Empty; } set { _elementId = value; } }

        /// <summary>
        /// A Friendly Taxonomy Label to represent the Element
        /// </summary>
        public string ElementLabel { get; set; }
        /// <summary>
        /// Label fields have no defaults and stay null unless set.
        /// </summary>
        public string ElementLabelRole { get; set; }
        public string ElementStandardLabel { get; set; }

        /// <summary>
        /// A collection of dimention to member mappings
        /// 
        /// A Dimension is a Member reference
        /// </summary>
        public IEnumerable<string> DimensionMemberIds { get; set; }

        /// <summary>
        /// The scale of the value, if numeric
        /// </summary>
        public string Scale { get; set; }
        /// <summary>
        /// Scale, CalendarData, DataType and Precision are kept as strings with no parsing or
        /// validation here.
        /// </summary>
        public string CalendarData { get; set; }

        /// <summary>
        /// The datatype of the value
        /// </summary>
        public string DataType { get; set; }
        public string Precision { get; set; }

        /// <summary>
        /// The Key for Multiple CellRegions
        /// </summary>
        public IRegionKey RegionKey { get; set; }

        /// <summary>
        /// Because the class is Serializable, the sequences assigned here and to
        /// DimensionMemberIds, and the object behind RegionKey, must be serializable too.
        /// </summary>
        public IEnumerable<string> ParentSectionIds { get; set; }


        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool IsTextBlock { get; set; }

        public string ReportName { get; set; }

        public string LeafLabel { get; set; }

        /// <summary>
        /// Nullable so an unset position differs from position 0.
        /// </summary>
        public int? DocumentSortIndex { get; set; }


        #endregion PROPERTIES END

    }
}
