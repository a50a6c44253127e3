/*
 * Derives fixed-location overrides for a report row from the column parts on the same sheet. For a
 * row location with criteria, each column part's element set is matched type by type against the
 * row's set. Matching types are gathered into one override per column part, and the row's time
 * type is added whenever a column type resolves to a year or year-month. Element results are
 * loaded lazily, only when a generic column type has to be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal static class DocumentModelExtensions
    {
        /// <summary>
        /// The arguments are checked here, outside the iterator, so null arguments throw at call
        /// time instead of on first enumeration.
        /// </summary>
        public static IEnumerable<LocationOverrideInfo> GetRowOverrides(this ReportSheetDefinition sheetDefinition, Location location, DataSession session)
        {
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

            return GetRowOverridesIterator(sheetDefinition, location, session);
        }

        private static IEnumerable<LocationOverrideInfo> GetRowOverridesIterator(ReportSheetDefinition sheetDefinition, Location location, DataSession session)
        {
            // Only row locations get overrides; column and other locations yield an empty
            // sequence.
            if (location.LocationInfo.TargetIdentity != LocationInfo.RowLocationInfoIdentity)
            {
                yield break;
            }

            //Retrieve the row criteria
            var part = sheetDefinition.GetPart(location);
            var criteriaSet = part?.HasCriteria == true
                ? part.Criteria.GetElementSet(session.DataInstance)
                : null;
            if (criteriaSet == null)
            {
                yield break;
            }

            //Set up a reusable list and lazy-loader for resolving generic types
            var identityList = new List<ReportElementType>();
            // Not thread-safe; the element result is loaded on first access, and only if some
            // column type needs resolving.
            var rer = new Lazy<ReportElementResult>(session.GetElements, false);

            //Filter to column parts with criteria
            var columnParts = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity)
                .Where(p => p.HasCriteria);
            var hasColumnParts = columnParts.Any();
            if (!hasColumnParts)
            {
                yield break;
            }

            // Computed once for all column sets, after the early exits, so a row with no column
            // parts never scans its own types.
            var tuple = GetRowTimeInfo(criteriaSet, rer);
            var rowTimeType = tuple.Item1;
            var containsTimeType = tuple.Item2;

            var columnCriteriaSets = columnParts.Select(p => p.Criteria.GetElementSet(session.DataInstance)).Where(s => s != null);
            foreach(var columnSet in columnCriteriaSets)
            {
                // The same list instance is reused, so it is emptied before each column set.
                identityList.Clear();

                //Check each type
                foreach (var elementType in columnSet.ElementTypes())
                {
                    //Row criteria contains it as is
                    if (criteriaSet.ContainsType(elementType))
                    {
                        identityList.Add(elementType);
                        continue;
                    }

                    //Need to resolve generic type
                    var unwrappedType = elementType.KnownElementType == KnownElementType.Normal
                        ? rer.Value.GetResolvedElementType(elementType)
                        : elementType;

                    //Check if we have a resolved generic year/month, as these need adding to the override
                    var isWrapped = unwrappedType.KnownElementType == KnownElementType.Year
                        || unwrappedType.KnownElementType == KnownElementType.YearMonth;
                    // Example: the row holds a YearMonth type and a column holds a generic type
                    // that resolves to Year, so the row's YearMonth type is added for that column.
                    if (containsTimeType && isWrapped)
                    {
                        identityList.Add(rowTimeType);
                    }
                }

                //Add the fixed location to the list - the list is shared so we need to create a new obj
                if (identityList.Count > 0)
                {
                    // A column set with no matching types yields no override.
                    yield return new LocationOverrideInfo(LocationOverrideType.FixedLocation, identityList);
                }
            }
        }

        /// <summary>
        /// Stops at the first row type that is either year or year-month, or generic; a generic
        /// type is resolved through its WrappedTypeId and counted as a time type without checking
        /// what it resolves to. Example: row types Account then YearMonth give (YearMonth, true); a
        /// row with neither kind gives (null, false).
        /// </summary>
        private static (ReportElementType, bool) GetRowTimeInfo(ReportElementSet rowSet, Lazy<ReportElementResult> elementResult)
        {
            var containsTimeType = false;
            ReportElementType rowTimeType = null;
            foreach (var eType in rowSet.ElementTypes())
            {
                //Check if we have year or year-month
                containsTimeType = eType.KnownElementType == KnownElementType.Year
                    || eType.KnownElementType == KnownElementType.YearMonth;
                if (containsTimeType)
                {
                    rowTimeType = eType;
                    break;
                }

                //Check for generic types - these need to be resolved to get the actual type
                if (eType is WrappedReportElementType wrappedETypeId)
                {
                    rowTimeType = elementResult.Value.GetElementType(wrappedETypeId.WrappedTypeId);
                    containsTimeType = true;
                    break;
                }
            }

            return (rowTimeType, containsTimeType);
        }
    }
}
