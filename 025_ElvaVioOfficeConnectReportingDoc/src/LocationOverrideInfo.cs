/*
 * Pairs a location override type with the report element types it covers, both fixed at
 * construction.
 */
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public class LocationOverrideInfo
    {
        public LocationOverrideType OverrideType { get; }

        public IEnumerable<ReportElementType> ElementTypes { get; }

        public LocationOverrideInfo(LocationOverrideType overrideType, IEnumerable<ReportElementType> elementTypes)
        {
            OverrideType = overrideType;
            // Null becomes an empty sequence, so ElementTypes can be enumerated without a null
            // check.
            ElementTypes = elementTypes ?? System.Linq.Enumerable.Empty<ReportElementType>();
        }
        public LocationOverrideInfo(LocationOverrideType overrideType) : this(overrideType, null)
        {
        }
        /// <summary>
        /// Shared instance with type None and no element types.
        /// </summary>
        public static readonly LocationOverrideInfo Default = new LocationOverrideInfo(LocationOverrideType.None);
    }
}
