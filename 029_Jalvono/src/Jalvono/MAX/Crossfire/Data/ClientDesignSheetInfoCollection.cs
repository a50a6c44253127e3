using ElvaVio.Common;
using System;
using System.Collections.Generic;
using Jalvono.MAX.Crossfire.Data.Document;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// A sub-class for automatically collecting ClientDesignSheet.
    /// </summary>
    [Serializable]
    internal class ClientDesignSheetInfoCollection: DualKeyedCollection<string, Guid, WorksheetInfo>
    {
        /// <summary>
        /// Creates a new collection (the name is case insensitive).
        /// </summary>
        internal ClientDesignSheetInfoCollection()
            : base(StringComparer.CurrentCultureIgnoreCase, null)
        {
        }

        /// <summary>
        /// Creates a new collection and adds all of the items in the passed
        /// enumerable to the collection.
        /// </summary>
        /// <param name="list">
        /// The <see cref="IEnumerable{T}"/> of objects to add to the
        /// collection.
        /// </param>
        /// <exception cref="ArgumentNullException"/>
        internal ClientDesignSheetInfoCollection(IEnumerable<WorksheetInfo> list) : this()
        {
            // A null list fails before anything is added. A null item inside the list fails later
            // in GetKeyForItem.
            if (list == null) { throw new ArgumentNullException("list"); }

            foreach(var item in list)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Returns the sheet with the passed sheet name or null if no such item
        /// exists in the collection.
        /// </summary>
        /// <param name="sheetName">The sheets's name to use for lookup.</param>
        /// <returns>The matching sheet or null.</returns>
        public WorksheetInfo GetSheet(string sheetName)
        {
            WorksheetInfo rule;
            bool found = Dictionary.TryGetValue(sheetName, out rule);

            return (found) ? rule: null;
        }

        /// <summary>
        /// The sheet name is the first key. The comparer given in the constructor makes two names
        /// that differ only in case collide.
        /// </summary>
        protected override string GetKeyForItem(WorksheetInfo item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }
            return item.Name;

        }
        /// <summary>
        /// Gets the key for the passed item.
        /// </summary>
        /// <param name="item">An <see cref="WorksheetInfo"/> instance.</param>
        /// <returns>The sheet's sheet key.</returns>
        /// <exception cref="ArgumentNullException"/>
        protected override Guid GetSecondKeyForItem(WorksheetInfo item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }
            return item.SheetKey;
        }
        
        /// <summary>
        /// Renames a sheet entry in place so lookups by the new name reach the same item. Nothing
        /// happens when the old name is absent. Names compare ignoring case under the current
        /// culture, so "Sheet1" and "SHEET1" are the same key.
        /// </summary>
        internal void UpdateSheetName(string oldSheetName, string newSheetName)
        {
            if (Contains(oldSheetName))
            {
                var itemToRename = this[oldSheetName];
                // The entry is re-keyed while Name still holds the old value, and only then is the
                // item's Name updated to match.
                ChangeItemKey(itemToRename, newSheetName);
                itemToRename.Name = newSheetName;
            }
        }
    }

}
