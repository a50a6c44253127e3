using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A cache key that uniquely identifies any location range requests.
    /// </summary>
    public record LocationRangeCacheKey
    {
        /// <param name="bookName">The book that contains the location range.</param>
        /// <param name="sheetId">The identifier for the worksheet that contains the location range.</param>
        /// <param name="sheetName">The name of the worksheet that contains the location range.</param>
        /// <param name="address">The address of the location range.</param>
        /// <param name="maximumCount">The maximum count of the location range.</param>
        public LocationRangeCacheKey(
            string bookName,
            Guid sheetId,
            string sheetName,
            string address,
            int maximumCount)
        {
            // All five values feed the record's generated Equals and GetHashCode, so two keys
            // match only when every one agrees. Strings compare ordinally and case-sensitively, so
            // "A1" and "a1" give different keys. Null strings are accepted, and two nulls count as
            // equal.
            BookName = bookName;
            SheetId = sheetId;
            SheetName = sheetName;
            Address = address;
            // Only this constructor assigns the private setters, so the hash code stays fixed
            // while the key is held in a cache.
            MaximumCount = maximumCount;
        }

        /// <summary>The book that contains the location range.</summary>
        public string BookName { get; private set; }

        /// <summary>The identifier for the worksheet that contains the location range.</summary>
        public Guid SheetId { get; private set; }

        /// <summary>The name of the worksheet that contains the location range.</summary>
        public string SheetName { get; private set; }

        /// <summary>The address of the location range.</summary>
        public string Address { get; private set; }

        /// <summary>The maximum count of the location range.</summary>
        public int MaximumCount { get; private set; }
    }
}
