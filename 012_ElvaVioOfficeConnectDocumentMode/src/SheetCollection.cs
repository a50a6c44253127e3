using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Defines an internal class to hold objects of type <see cref="Sheet"/> indexed by their id.
    /// </summary>
    internal class SheetCollection : KeyedCollection<Guid, Sheet>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetCollection"/> class.
        /// </summary>
        public SheetCollection()
            : base(EqualityComparer<Guid>.Default)
        {
        }

        /// <summary>
        /// Returns the sheet identified by <paramref name="id"/>, or null if a sheet with such
        /// id does not exist in this collection.
        /// </summary>
        /// <param name="id">Sheet id.</param>
        /// <returns>The sheet, or null if the sheet doesn't exist.</returns>
        public Sheet GetSheet(Guid id)
        {
            // The base collection creates its lookup dictionary lazily, so it is null until the
            // first sheet is added.
            if (this.Dictionary == null)
            {
                return null;
            }

            // An unknown id leaves sheet at its default, so the method returns null and does not
            // throw.
            this.Dictionary.TryGetValue(id, out Sheet sheet);
            return sheet;
        }

        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override Guid GetKeyForItem(Sheet item)
        {
            // Sheets are keyed by Id, so two sheets with the same Id cannot both be stored.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            return item.Id;
        }
    }
}
