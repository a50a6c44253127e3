using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Identifies a selection of cells by workbook, sheet, address and the most locations asked
    /// for. Keys are equal when all of these are equal, so a cached selection is reused only while
    /// none of them has changed.
    /// </summary>
    public sealed class LocationRangeCacheKey : IEquatable<LocationRangeCacheKey>
    {
        private readonly string workbookFullName;
        private readonly Guid sheetId;
        private readonly string sheetName;
        private readonly string selectionLink;
        private readonly int maximumCount;

        public LocationRangeCacheKey(string workbookFullName, Guid sheetId, string sheetName, string selectionLink, int maximumCount)
        {
            this.workbookFullName = workbookFullName;
            this.sheetId = sheetId;
            this.sheetName = sheetName;
            this.selectionLink = selectionLink;
            this.maximumCount = maximumCount;
        }

        public bool Equals(LocationRangeCacheKey other)
        {
            return !(other is null)
                && string.Equals(this.workbookFullName, other.workbookFullName, StringComparison.Ordinal)
                && this.sheetId == other.sheetId
                && string.Equals(this.sheetName, other.sheetName, StringComparison.Ordinal)
                && string.Equals(this.selectionLink, other.selectionLink, StringComparison.Ordinal)
                && this.maximumCount == other.maximumCount;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LocationRangeCacheKey);
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.workbookFullName, this.sheetId, this.sheetName, this.selectionLink, this.maximumCount);
        }
    }
}
