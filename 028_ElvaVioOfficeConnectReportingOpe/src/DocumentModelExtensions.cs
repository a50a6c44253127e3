using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal static class DocumentModelExtensions
    {
        /// <summary>
        /// Returns all <see cref="LocationOverrideInfo"/> objects associated with the given location, and formed from the given report sheet definition.
        /// </summary>
        /// <param name="sheetDefinition">The report sheet definition from which to read the override information.</param>
        /// <param name="location">The location for which to retrieve overrides.</param>
        /// <param name="session">The data session to use for element information.</param>
        /// <returns>All overrides associated with the location.</returns>
        public static IEnumerable<LocationOverrideInfo> GetRowOverrides(this ReportSheetDefinition sheetDefinition, Location location, DataSession session)
        {
            // Arguments are checked here, outside the local iterator, so a null argument throws at
            // the call instead of on first enumeration.
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // All work below is deferred until the result is enumerated, and it is repeated on
            // every enumeration.
            return GetRowOverridesIter();

            IEnumerable<LocationOverrideInfo> GetRowOverridesIter()
            {
                // Don't do any work if this isn't a row.
                if (location.LocationInfo.TargetIdentity != LocationInfo.RowLocationInfoIdentity)
                {
                    yield break;
                }

                // If there's no row criteria, we're done - bail.
                var rowParts = sheetDefinition.GetPart(location);
                // A part without criteria and criteria that yield no element set are both treated
                // as having no row criteria.
                var rowSet = rowParts?.HasCriteria == true ? rowParts.Criteria.GetElementSet(session.DataInstance) : null;
                if (rowSet is null)
                {
                    yield break;
                }


                var columnOverrides = new List<ReportElementType>();
                // Element information is fetched at most once per enumeration, and only when a
                // resource column type or a wrapped row type needs resolving. The lazy value is
                // not thread-safe, so one enumeration should stay on one thread.
                var elementResult = new Lazy<ReportElementResult>(() => session.GetElements(), false);

                // If there are no column (filter) parts, then there can't be any overrides, so bail out.
                var columnParts = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity).Where(p => p.HasCriteria);
                // columnParts is a deferred query, so Any and the loop below each evaluate it.
                if (!columnParts.Any())
                {
                    yield break;
                }

                // The row's time information is computed once and shared by every column set.
                var timePeriodInfo = GetRowTimeInfo(rowSet, elementResult);

                // Walk over each column's element set, and collect its overrides.
                foreach (var columnSet in columnParts.Select(p => p.Criteria.GetElementSet(session.DataInstance)).Where(s => s != null))
                {
                    // Note: this required some correctness tweaking to deal with various inheritance and remote
                    // relationships between element types.
                    columnOverrides.Clear();
                    // The list is cleared per column set, so each yielded override lists only the
                    // types from that column's criteria.
                    foreach (var columnType in columnSet.ElementTypes())
                    {
                        // We can do a direct check since there's a HAS relationship between them.
                        if (rowSet.ContainsType(columnType))
                        {
                            columnOverrides.Add(columnType);
                            continue;
                        }

                        // Need to resolve the given column type to get the "true" type.
                        var resolvedColumnType = columnType.KnownElementType != KnownElementType.Resource
                            ? columnType
                            : elementResult.Value.GetResolvedElementType(columnType);

                        // The check uses the resolved type, so a resource column type counts as a
                        // time period when it resolves to a time or fiscal period.
                        var currentTypeIsTimePeriod = resolvedColumnType.KnownElementType == KnownElementType.TimePeriod || resolvedColumnType.KnownElementType == KnownElementType.FiscalPeriod;

                        // Check if the row actually contains an element of this given type.

                        if (timePeriodInfo.containsTimePeriodOverlapElementType && currentTypeIsTimePeriod)
                        {
                            // The row's time type is recorded, not the column type. Two
                            // time-period column types in one set add it twice.
                            columnOverrides.Add(timePeriodInfo.timePeriodOverlapType);
                        }
                    }

                    // Column sets with no overrides yield nothing, so the sequence can be empty
                    // even when column criteria exist.
                    if (columnOverrides.Count > 0)
                    {
                        yield return new LocationOverrideInfo(LocationOverrideType.Row, columnOverrides);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first row type that is a time or fiscal period, or the type referenced by
        /// the first wrapped row type, whichever comes first. Returns (null, false) when neither
        /// occurs.
        /// </summary>
        private static (ReportElementType timePeriodOverlapType, bool containsTimePeriodOverlapElementType) GetRowTimeInfo(ReportElementSet rowSet, Lazy<ReportElementResult> elementResult)
        {
            ReportElementType time = null;
            bool containsTime = false;
            foreach (var rowType in rowSet.ElementTypes())
            {
                containsTime = rowType.KnownElementType == KnownElementType.TimePeriod || rowType.KnownElementType == KnownElementType.FiscalPeriod;
                if (containsTime)
                {
                    time = rowType;
                    break;
                }
                else if (rowType is WrappedReportElementType wrapped)
                {
                    // The referenced type ends the search and is reported as the overlap type
                    // without checking its kind.
                    time = elementResult.Value.GetElementType(wrapped.WrappedTypeId);
                    containsTime = true;
                    break;
                }
            }

            return (time, containsTime);
        }
    }
}
