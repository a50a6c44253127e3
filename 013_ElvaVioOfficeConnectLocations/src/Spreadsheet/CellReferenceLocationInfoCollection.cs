using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// The cell references of one sheet, keyed by their key. Contains(int) checks the key only and
    /// Contains(CellAddress) the referenced address only. Entries read after one with the same key
    /// or address are kept apart as duplicates.
    /// </summary>
    public class CellReferenceLocationInfoCollection : KeyedCollection<int, CellReferenceLocationInfo>
    {
        private readonly List<CellReferenceLocationInfo> duplicateLocations = new List<CellReferenceLocationInfo>();

        public CellReferenceLocationInfoCollection()
        {
        }

        public CellReferenceLocationInfoCollection(IEnumerable<CellReferenceLocationInfo> locationInfos)
        {
            foreach (var locationInfo in locationInfos)
            {
                this.Add(locationInfo);
            }
        }

        /// <summary>
        /// Gets the entries that repeat the key or address of an entry of the collection.
        /// </summary>
        public IEnumerable<CellReferenceLocationInfo> DuplicateLocations => this.duplicateLocations;

        public bool Contains(CellAddress cellAddress)
        {
            return this.Any(l => l.CellLocationInfo.CellAddress == cellAddress);
        }

        public void AddDuplicateLocation(CellReferenceLocationInfo locationInfo)
        {
            this.duplicateLocations.Add(locationInfo);
        }

        protected override int GetKeyForItem(CellReferenceLocationInfo item)
        {
            return item.Key;
        }
    }
}
