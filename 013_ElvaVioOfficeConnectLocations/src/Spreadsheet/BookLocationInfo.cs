/*
 * Describes a whole workbook by its name; infos match when names are equal ordinally, so names
 * differing only in case are distinct books.
 */
using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A whole workbook, named by its full name.
    /// </summary>
    public class BookLocationInfo : LocationInfo
    {
        public BookLocationInfo(string bookName)
        {
            this.BookName = bookName;
        }

        public override LocationInfoIdentity Identity => BookLocationInfoIdentity;

        public string BookName { get; }

        public override bool Equals(object obj)
        {
            return obj is BookLocationInfo other && string.Equals(this.BookName, other.BookName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Hashes with the ordinal comparer that Equals uses, so equal names hash alike; a null
            // name gives 0.
            return this.BookName == null ? 0 : StringComparer.Ordinal.GetHashCode(this.BookName);
        }
    }
}
