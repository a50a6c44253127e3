/*
 * Works out the effective properties of one spreadsheet coordinate from the cell, row and column
 * report parts held in a CoordinateParts value. GetCombinedPropertiesAsync picks a location and
 * label, then merges suppressions in column, row, cell order, filling in book-level row and column
 * defaults. It builds separate properties for each part and combines criteria from the parts with
 * the sheet, book and user defaults unless those are suppressed. When a criteria helper is
 * supplied, it adjusts the combined criteria and resolves calendar elements. The synchronous
 * overloads block on the async path.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class CombinedPropertiesResolver
    {
        private readonly ILocationManagerAsync locationManager;
        /// <summary>
        /// Flags enum of document-wide suppressions; MergeBookSuppressions reads its row and column
        /// zero and null bits only where a part leaves those settings unset.
        /// </summary>
        private readonly ReportSuppressions documentSuppressions;
        private readonly CoordinateParts coordinateParts;
        private readonly ReportCriteria userDefaultCriteria;
        private readonly ReportCriteria bookCriteria;
        private readonly ReportCriteria sheetCriteria;
        /// <summary>
        /// May be null; criteria are then still combined but neither updated nor resolved to
        /// calendar elements.
        /// </summary>
        private readonly CriteriaHelper criteriaHelper;
        private readonly string bookName;

        /// <summary>
        /// The location manager, book name and coordinate parts are checked, and an empty book name
        /// throws like a null one; criteria, suppressions and the helper are stored as given.
        /// </summary>
        public CombinedPropertiesResolver(ILocationManagerAsync locationManager, string bookName, CoordinateParts coordinateParts, ReportCriteria sheetCriteria, ReportCriteria userDefaultCriteria, ReportCriteria bookCriteria, ReportSuppressions documentSuppressions, CriteriaHelper criteriaHelper)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.bookName = !(string.IsNullOrEmpty(bookName)) ? bookName : throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            this.coordinateParts = coordinateParts ?? throw new ArgumentNullException(nameof(coordinateParts));
            this.documentSuppressions = documentSuppressions;
            this.userDefaultCriteria = userDefaultCriteria;
            this.bookCriteria = bookCriteria;
            this.sheetCriteria = sheetCriteria;
            this.criteriaHelper = criteriaHelper;
        }

        /// <summary>
        /// Blocks the calling thread until the async overload finishes, with defaults included.
        /// </summary>
        public CombinedProperties GetCombinedProperties()
        {
            return GetCombinedPropertiesAsync().GetAwaiter().GetResult();
        }

        public CombinedProperties GetCombinedProperties(bool suppressDefaults, ReportCriteria requiredDefaults)
        {
            return GetCombinedPropertiesAsync(suppressDefaults, requiredDefaults).GetAwaiter().GetResult();
        }

        public Task<CombinedProperties> GetCombinedPropertiesAsync()
        {
            return GetCombinedPropertiesAsync(false, null);
        }

        /// <summary>
        /// Returns null when the coordinate has no cell, row or column part.
        /// </summary>
        public async Task<CombinedProperties> GetCombinedPropertiesAsync(bool suppressDefaults, ReportCriteria requiredDefaults)
        {
            if (coordinateParts.Cell == null && coordinateParts.Row == null && coordinateParts.Column == null)
            {
                return null;
            }

            ReportLabel label = null;
            CellAddress cellAddress;
            Location location;

            // A cell part wins: its own location and label are used, and row and column labels are
            // ignored.
            if (coordinateParts.Cell != null)
            {
                location = coordinateParts.Cell.Location;
                if (coordinateParts.Cell.Content is ReportLabel reportLabel)
                {
                    label = reportLabel;
                }
            }
            else if (coordinateParts.Row != null && coordinateParts.Column != null)
            {
                // With a row and a column but no cell, the address is their intersection, e.g. a
                // row part on row 5 and a column part on column 3 give (5, 3), and a location is
                // created for it in this book.
                cellAddress = new CellAddress(coordinateParts.Row.Location.GetCellAddress().Row, coordinateParts.Column.Location.GetCellAddress().Column);
                location = await locationManager.CreateLocationAsync(LocationHelper.GetLocationInfo(bookName, Guid.Empty, cellAddress), false).ConfigureAwait(false);

                var rowLabel = coordinateParts.Column.Content as ReportLabel;
                var columnLabel = coordinateParts.Row.Content as ReportLabel;

                // A label is taken only when exactly one of the two parts has one; if both do, the
                // coordinate gets no label.
                if (rowLabel != null)
                {
                    if (columnLabel == null)
                    {
                        label = rowLabel;
                    }
                }
                else if (columnLabel != null)
                {
                    label = columnLabel;
                }
            }
            else
            {
                // Only one of row or column can be present here, since the all-null case returned
                // early.
                var part = coordinateParts.Row ?? coordinateParts.Column;
                location = part.Location;
                if (part.Content is ReportLabel reportLabel)
                {
                    label = reportLabel;
                }
            }

            // Later merges override earlier ones, so cell settings beat row settings, which beat
            // column settings.
            var suppressions = new PartSuppressions();

            MergePartSuppressions(suppressions, MergeBookSuppressions(coordinateParts.Column?.Suppressions, false));
            MergePartSuppressions(suppressions, MergeBookSuppressions(coordinateParts.Row?.Suppressions, true));
            MergePartSuppressions(suppressions, coordinateParts.Cell?.Suppressions);

            // The location's address is preferred, which for a row-and-column pair is the
            // intersection computed above.
            if (location != null)
            {
                cellAddress = location.GetCellAddress();
            }
            else
            {
                cellAddress = coordinateParts.CellAddress;
            }

            var cellProperties = CoordinateProperties.Create(coordinateParts.Cell, coordinateParts.CellAddress, criteriaHelper);

            // Row properties are addressed at column 0 of the coordinate's row, and column
            // properties at row 0 of its column, each carrying its group element and hierarchy
            // flag.
            var rowProperties = CoordinateProperties.Create(coordinateParts.Row, new CellAddress(coordinateParts.CellAddress.Row, 0),
                criteriaHelper, new ExtendedCoordinateCreationInfo()
                {
                    GroupElement = coordinateParts.RowGroupElement,
                    IsInHierarchy = coordinateParts.RowIsInHierarchy
                });

            var columnProperties = CoordinateProperties.Create(coordinateParts.Column, new CellAddress(0, coordinateParts.CellAddress.Column), 
                criteriaHelper, new ExtendedCoordinateCreationInfo()
                {
                    GroupElement = coordinateParts.ColumnGroupElement, 
                    IsInHierarchy = coordinateParts.ColumnIsInHierarchy
                });

            ReportCriteria combinedCriteria = null;
            IEnumerable<CalendarElementIdentity> calendarElements = null;

            var hasCellCriteria = false;
            var allCriteriaList = new List<ReportCriteria>(6); // usually one from each of cell, row, column, sheet, user, book
            if (cellProperties?.Criteria != null)
            {
                allCriteriaList.Add(cellProperties.Criteria);
                hasCellCriteria = true;
            }
            if (rowProperties?.Criteria != null)
            {
                allCriteriaList.Add(rowProperties.Criteria);
            }
            if (columnProperties?.Criteria != null)
            {
                allCriteriaList.Add(columnProperties.Criteria);
            }

            // Criteria are combined only when the cell has criteria or at least two parts do; for
            // example, row criteria alone give a count of 1 with no cell criteria, so
            // combinedCriteria stays null and no defaults are added.
            if (hasCellCriteria || allCriteriaList.Count > 1)
            {
                // Defaults follow the part criteria in sheet, book, user order; with
                // suppressDefaults set, only requiredDefaults is added, and only if given.
                if (!suppressDefaults)
                {
                    allCriteriaList.AddRange(new[] { sheetCriteria, bookCriteria, userDefaultCriteria });
                }
                else if (requiredDefaults != null)
                {
                    allCriteriaList.Add(requiredDefaults);
                }

                combinedCriteria = ReportCriteria.Combine(allCriteriaList);

                if (criteriaHelper != null)
                {
                    // Currency injection is suppressed during the update, and calendar elements
                    // are resolved from the updated criteria.
                    combinedCriteria = criteriaHelper.UpdateCriteria(combinedCriteria, CriteriaProviderOptions.SuppressCurrencyInjection);
                    calendarElements = await criteriaHelper.ResolveCalendarCriteriaAsync(combinedCriteria).ConfigureAwait(false);
                }
            }

            // The combined object uses the resolved address, merged suppressions and chosen label
            // even when criteria and calendar elements are null.
            var combinedProperties = CoordinateProperties.Create(cellAddress, combinedCriteria, label, suppressions, false, calendarElements);

            return new CombinedProperties(cellAddress, cellProperties, rowProperties, columnProperties, combinedProperties, sheetCriteria, userDefaultCriteria, bookCriteria);
        }

        /// <summary>
        /// Copies into suppressions only what targetSuppressions sets: a null target changes
        /// nothing, and unset nullable flags keep the earlier value.
        /// </summary>
        private static void MergePartSuppressions(PartSuppressions suppressions, PartSuppressions targetSuppressions)
        {
            if (targetSuppressions == null)
            {
                return;
            }

            // A non-empty list of suppression locations replaces the accumulated list rather than
            // adding to it; an empty list leaves it untouched.
            if (targetSuppressions.SuppressionLocations.Count > 0)
            {
                suppressions.ClearSuppressionLocations();
                suppressions.AddSuppressionLocations(targetSuppressions.SuppressionLocations);
            }

            if (targetSuppressions.SuppressRounding.HasValue)
            {
                suppressions.SuppressRounding = targetSuppressions.SuppressRounding;
            }

            if (targetSuppressions.SuppressZero.HasValue)
            {
                suppressions.SuppressZero = targetSuppressions.SuppressZero;
            }

            if (targetSuppressions.SuppressNull.HasValue)
            {
                suppressions.SuppressNull = targetSuppressions.SuppressNull;
            }
        }

        /// <summary>
        /// Copies a part's suppressions into a new object, then fills unset zero and null flags
        /// from the document's row or column bits; a null input returns null, so book defaults
        /// never apply to a part without suppressions.
        /// </summary>
        private PartSuppressions MergeBookSuppressions(PartSuppressions sourceSuppressions, bool isRow)
        {
            if (sourceSuppressions == null)
            {
                return null;
            }

            var suppressions = new PartSuppressions();
            suppressions.SuppressZero = sourceSuppressions.SuppressZero;
            suppressions.SuppressNull = sourceSuppressions.SuppressNull;
            suppressions.SuppressRounding = sourceSuppressions.SuppressRounding;
            suppressions.AddSuppressionLocations(sourceSuppressions.SuppressionLocations);


            // An explicit part setting, true or false, beats the document flag; the document flag
            // can only turn suppression on, never off.
            if (!suppressions.SuppressZero.HasValue)
            {
                var hasSuppression = ((isRow ? ReportSuppressions.RowZero : ReportSuppressions.ColumnZero) & documentSuppressions) != ReportSuppressions.None;
                if (hasSuppression)
                {
                    suppressions.SuppressZero = true;
                }
            }

            if (!suppressions.SuppressNull.HasValue)
            {
                var hasSuppression = ((isRow ? ReportSuppressions.RowNull : ReportSuppressions.ColumnNull) & documentSuppressions) != ReportSuppressions.None;
                if (hasSuppression)
                {
                    suppressions.SuppressNull = true;
                }
            }

            return suppressions;
        }
    }
}
