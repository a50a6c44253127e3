/*
 * Holds search text and a search type with value equality. Two options are equal when their texts
 * match under ordinal case-insensitive comparison and their types are the same.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ElementSearchOptions : IEquatable<ElementSearchOptions>
    {
        public ElementSearchOptions(string searchText)
        {
            SearchText = Throw.IfNull(searchText, nameof(searchText));
        }

        public string SearchText { get; }
        /// <summary>
        /// With the one-argument constructor this stays the enum's default value.
        /// </summary>
        public ElementSearchType SearchType { get; }

        public ElementSearchOptions(string searchText, ElementSearchType searchType)
            : this(searchText)
        {
            SearchType = searchType;
        }

        public bool Equals(ElementSearchOptions other)
        {
            if (other == null)
            {
                return false;
            }

            return SearchText.Equals(other.SearchText, StringComparison.OrdinalIgnoreCase) && SearchType == other.SearchType;
        }

        public override bool Equals(object obj)
        {
            return obj is ElementSearchOptions other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashing uses the same OrdinalIgnoreCase comparer as Equals, so "Abc" and "ABC" hash
            // alike, as hash-based collections require.
            return GeneralUtility.CombineHashCodes(StringComparer.OrdinalIgnoreCase.GetHashCode(SearchText), SearchType);
        }
    }
}
