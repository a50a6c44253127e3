using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Suppression of repeated labels on a nugget: the rows whose labels depend on it.
    /// </summary>
    [Serializable]
    public class LabelSuppression
    {
        private List<Location> dependentRows = new List<Location>();

        /// <summary>
        /// The rows whose labels the suppression depends on.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Location> DependentRows => this.dependentRows;

        public bool ContainsDependentRow(Location location)
        {
            return this.dependentRows.Contains(location);
        }

        /// <summary>
        /// Reads the dependent rows back from the location manager (through the cache when one is
        /// given), so that rows that moved are found at their new position; rows that no longer
        /// exist are dropped.
        /// </summary>
        public void UpdateDependentRowLocations(ILocationCache cache, Guid sheetKey)
        {
            this.dependentRows = this.dependentRows
                .Select(row => LocationHelper.GetLocationInfo(null, sheetKey, row.LocationInfo))
                .Select(info => cache == null ? LocationManager.Instance.GetLocation(info) : LocationManager.Instance.GetLocation(info, cache))
                .Where(row => row != null && LocationHelper.GetCellAddress(row) != ElvaVio.OfficeConnect.Common.CellAddress.Empty)
                .ToList();
        }
    }
}
