using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Helpers that match report parts to cells, whole rows or whole columns of a report sheet.
    /// </summary>
    public static class ReportSheetDefinitionExtensions
    {
        /// <summary>
        /// Determines all report part locations that overlay the location.
        /// </summary>
        /// <param name="reportSheetDefinition">The report sheet definition.</param>
        /// <param name="locations">The locations.</param>
        /// <param name="bookName">The name of the book.</param>
        /// <param name="sheetKey">The key that identifies the sheet.</param>
        /// <param name="criteriaOnly">
        /// True to return locations of report part criteria only; otherwise false to return locations associated with any report part type.
        /// </param>
        /// <returns>The set of intersecting locations.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="reportSheetDefinition"/> is a null reference.
        /// The <paramref name="locations"/> is a null reference.
        /// </exception>
        public static IEnumerable<ILocationInfo> GetIntersectingLocations(this ReportSheetDefinition reportSheetDefinition, IEnumerable<ILocationInfo> locations, string bookName, Guid sheetKey, bool criteriaOnly)
        {
            if (reportSheetDefinition == null)
                throw new ArgumentNullException(nameof(reportSheetDefinition));

            if (locations == null)
                throw new ArgumentNullException(nameof(locations));

            // The argument checks run here, eagerly, so a null argument throws at the call rather
            // than on first enumeration of the iterator.
            return GetIntersectingLocationsIterator(reportSheetDefinition, locations, bookName, sheetKey, criteriaOnly);
        }

        private static IEnumerable<ILocationInfo> GetIntersectingLocationsIterator(ReportSheetDefinition reportSheetDefinition, IEnumerable<ILocationInfo> locations, string bookName, Guid sheetKey, bool criteriaOnly)
        {
            // An empty input yields nothing and never asks the definition for its parts.
            if (!locations.Any())
                yield break;

            IEnumerable<ValueTuple<CellAddress, ILocationInfo>> valueTuples = null;
            foreach (ILocationInfo location in locations)
            {
                // Every input location is yielded first, so the result always contains the inputs
                // themselves, followed by any matches.
                yield return location;

                CellAddress cellAddress = LocationHelper.GetCellAddress(location);
                // A non-positive row or column marks a whole column or whole row; only those
                // addresses go on to look for overlaying parts, while single cells yield only
                // themselves.
                if (!cellAddress.IsEmpty && (cellAddress.Row <= 0 || cellAddress.Column <= 0))
                {
                    // The part query is built once, on the first whole row or column, and reused
                    // for later ones.
                    if (valueTuples == null)
                    {
                        // The query is lazy, so the parts are enumerated again for each whole row
                        // or column; with criteriaOnly set, only parts that have criteria take
                        // part.
                        valueTuples = reportSheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity).Where<ReportPart>((ReportPart p) =>
                        {
                            if (!criteriaOnly)
                            {
                                return true;
                            }
                            return p.HasCriteria;
                        }).Select<ReportPart, ValueTuple<CellAddress, ILocationInfo>>((ReportPart p) =>
                        {
                            return new ValueTuple<CellAddress, ILocationInfo>(LocationHelper.GetCellAddress(p.Location), p.Location.LocationInfo);
                        });
                    }
                    foreach (ValueTuple<CellAddress, ILocationInfo> valueTuple in valueTuples)
                    {
                        CellAddress item = valueTuple.Item1;
                        ILocationInfo locationInfo = valueTuple.Item2;
                        // A part matches when it shares the row or the column with the location; a
                        // whole column with row 0 matches parts in that column, or any part on row
                        // 0.
                        if (item.Row == cellAddress.Row || item.Column == cellAddress.Column)
                        {
                            // A single part can be yielded more than once if several inputs match
                            // it.
                            yield return LocationHelper.GetLocationInfo(bookName, sheetKey, locationInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the sheet overrides the specified location.
        /// </summary>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="location">The location.</param>
        /// <returns>The true if the sheet overrides the specified location; otherwise false.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="sheetDefinition"/> is a null reference.
        /// The <paramref name="location"/> is a null reference.
        /// </exception>
        public static bool HasCellOverrides(this ReportSheetDefinition sheetDefinition, Location location)
        {
            if (sheetDefinition == null)
                throw new ArgumentNullException(nameof(sheetDefinition));
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            // No book name and an empty sheet key are passed, so the matches carry no book or
            // sheet of their own.
            IEnumerable<ILocationInfo> intersectLocInfos = sheetDefinition.GetIntersectingLocations(new ILocationInfo[] { location.LocationInfo }, null, Guid.Empty, true);
            // The input location is always yielded first, so any more than one item means at least
            // one criteria part overlays it.
            return intersectLocInfos.HasMoreThanOneItem<ILocationInfo>();
        }

        /// <summary>
        /// Gets all parts with the criteria intersecting the specified location.
        /// </summary>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="location">The location.</param>
        /// <returns>The report parts for cells.</returns>
        public static IEnumerable<ReportPart> GetCellParts(this ReportSheetDefinition sheetDefinition, Location location)
        {
            Throw.IfNull(location, nameof(location));

            return sheetDefinition.GetCellParts(new ILocationInfo[] { location.LocationInfo });
        }

        /// <summary>
        /// Gets all parts with the criteria intersecting the specified locations.
        /// </summary>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="locations">The locations.</param>
        /// <returns>The report parts for cells.</returns>
        public static IEnumerable<ReportPart> GetCellParts(this ReportSheetDefinition sheetDefinition, IEnumerable<ILocationInfo> locations)
        {
            Throw.IfNull(sheetDefinition, nameof(sheetDefinition));
            // An empty location set is rejected here instead of yielding nothing.
            Throw.IfNullOrEmpty(locations, nameof(locations));

            // Validation stays eager; only the matching below is deferred.
            return GetCellPartsIterator(sheetDefinition, locations);
        }

        private static IEnumerable<ReportPart> GetCellPartsIterator(ReportSheetDefinition sheetDefinition, IEnumerable<ILocationInfo> locations)
        {
            // The inputs are sorted into whole rows, whole columns and single cells, so each part
            // is tested with three set lookups instead of against every input.
            var rows = new HashSet<int>();
            var columns = new HashSet<int>();
            var cells = new HashSet<CellAddress>();

            foreach (ILocationInfo location in locations)
            {
                CellAddress cellAddress = LocationHelper.GetCellAddress(location);
                if (cellAddress.IsRow)
                {
                    rows.Add(cellAddress.Row);
                }
                else if (cellAddress.IsColumn)
                {
                    columns.Add(cellAddress.Column);
                }
                else
                {
                    cells.Add(cellAddress);
                }
            }

            foreach (ReportPart part in sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity))
            {
                CellAddress partAddress = LocationHelper.GetCellAddress(part.Location);
                // A part is yielded at most once, even when it matches a cell, a row and a column
                // together.
                if (cells.Contains(partAddress) || columns.Contains(partAddress.Column) || rows.Contains(partAddress.Row))
                {
                    yield return part;
                }
            }
        }
    }
}
