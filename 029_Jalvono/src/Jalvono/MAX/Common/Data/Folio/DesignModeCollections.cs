using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data.Folio
{
    /// <summary>
    /// The design mode items of a sheet, at most one for each cell.
    /// </summary>
    [Serializable]
    public class DesignModeCollections<T>
        where T : DesignDisplayBase
    {
        private readonly Dictionary<CellAddress, T> items = new Dictionary<CellAddress, T>();

        public int Count => this.items.Count;

        /// <summary>
        /// Adds the item, replacing the item of the same cell.
        /// </summary>
        public void AddOrUpdateDesignModeItem(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.items[item.MyCellAddress] = item;
        }

        /// <summary>
        /// Finds the item of the same cell as the given one.
        /// </summary>
        public bool TryGetDesignModeItem(T key, out T item)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return this.items.TryGetValue(key.MyCellAddress, out item);
        }

        public IEnumerable<T> GetAllDesignModeItems()
        {
            return this.items.Values;
        }
    }
}
