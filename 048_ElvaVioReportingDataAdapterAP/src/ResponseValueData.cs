/*
 * Turns a custom report values response into lazily produced pairs of element-identity criteria
 * and cell results. The constructor checks its inputs, stores settings and assigns CriteriaResults
 * from CreateResponseValueLookup. That lookup pairs every row with every column that has a cell,
 * joining row, column and filter criteria. CreateCriteria maps each coordinate's elements to
 * identities, swaps in matching request elements and expands custom calendar coordinates through
 * the calendar converter. On large reports it may drop restricted default types and unregister
 * them from the shared defaultsData, and because the lookup is an iterator this work, side effects
 * included, runs again on every enumeration of CriteriaResults.
 */
using ElvaVio.Planning.Client.CustomReportValues;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Planning.Client;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElementType = Planning.Client.ElementType;
    using RollupMode = Planning.Client.RollupMode;

    /// <summary>
    /// Represents conversion of an AP Custom Report Values (CR) response
    /// criteria (RC) into Report Builder criteria, to be later transformed into report
    /// result cells (RR) reflecting corresponding CR response values.
    /// </summary>
    internal class ResponseValueData
    {
        private readonly CalendarConverter calendarConverter;
        private readonly IPlanningElementTypeFactory elementTypeFactory;
        private readonly bool rowAxisHasExpansions;
        private readonly bool columnAxisHasExpansions;
        private readonly int rowAxisId;
        private readonly int columnAxisId;
        private readonly DefaultsData defaultsData;
        private readonly int restrictedDefaultScanCellThreshold;
        private readonly int restrictedDefaultScanElementThreshold;

        /// <summary>
        /// The settings thresholds are copied once here; CriteriaResults receives an iterator that
        /// has not started, so nothing in the response is read until a caller enumerates it.
        /// </summary>
        public ResponseValueData(CustomReportValuesResponse response, CalendarConverter calendarConverter, DefaultsData defaultsData, IPlanningElementTypeFactory elementTypeFactory, IDictionary<ReportElementIdentity, ReportElementIdentity> requestElements, bool rowAxisHasExpansions, bool columnAxisHasExpansions, int rowAxisId, int columnAxisId, AdapterSettings adapterSettings)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (calendarConverter == null)
            {
                throw new ArgumentNullException(nameof(calendarConverter));
            }

            if (adapterSettings == null)
            {
                throw new ArgumentNullException(nameof(adapterSettings));
            }

            this.calendarConverter = calendarConverter;
            this.elementTypeFactory = elementTypeFactory ?? throw new ArgumentNullException(nameof(elementTypeFactory));
            this.restrictedDefaultScanCellThreshold = adapterSettings.RestrictedDefaultScanCellThreshold;
            this.restrictedDefaultScanElementThreshold = adapterSettings.RestrictedDefaultScanElementThreshold;
            this.rowAxisHasExpansions = rowAxisHasExpansions;
            this.columnAxisHasExpansions = columnAxisHasExpansions;
            this.rowAxisId = rowAxisId;
            this.columnAxisId = columnAxisId;
            this.defaultsData = defaultsData;
            this.CriteriaResults = this.CreateResponseValueLookup(response, requestElements);
        }

        /// <summary>
        /// The collection of CR response criteria to RR result values
        /// </summary>
        public IEnumerable<KeyValuePair<IEnumerable<ReportElementIdentity>, CriteriaResult>> CriteriaResults { get; }

        private IEnumerable<KeyValuePair<IEnumerable<ReportElementIdentity>, CriteriaResult>> CreateResponseValueLookup(CustomReportValuesResponse response, IDictionary<ReportElementIdentity, ReportElementIdentity> requestElements)
        {
            // Filter defaults are collected only when defaults are kept in the result and default
            // sets exist; otherwise the filter criteria end up empty.
            var scanDefaults = !this.defaultsData.ExcludeDefaultsInResult && (this.defaultsData.DefaultSets != null);

            IEnumerable<Coordinate> defaultCoordinates = scanDefaults
                ? response.Output.Report.Filters?.Coordinates?.Where(this.IsDefaultCoordinate).ToArray()
                : null;

            // Covers the disabled case as well as a response whose Filters or Coordinates are
            // null, so CreateCriteria always gets a sequence.
            defaultCoordinates ??= Enumerable.Empty<Coordinate>();

            // For example, 200 rows times 50 columns is 10000 cells, which turns the restricted
            // scan on when the cell threshold is below 10000.
            var useRestrictedScanMemory = response.Output.Report.Rows.Count * response.Output.Report.Columns.Count > this.restrictedDefaultScanCellThreshold;

            // CreateCriteria yields at least one sequence, so this is never null; with several
            // calendar variants among the filters, only the first is kept.
            var filterCriteria = this.CreateCriteria(defaultCoordinates, requestElements, CriteriaLocationType.None).FirstOrDefault();

            for (var rIndex = 0; rIndex < response.Output.Report.Rows.Count; rIndex++)
            {
                var row = response.Output.Report.Rows[rIndex];

                // rowCriteria is deferred, so it is rebuilt for every column with a cell, calling
                // the factory and defaultsData each time.
                var rowCriteria = this.CreateCriteria(row.Coordinates, requestElements, CriteriaLocationType.Row, useRestrictedScanMemory);

                for (var cIndex = 0; cIndex < response.Output.Report.Columns.Count; cIndex++)
                {
                    var column = response.Output.Report.Columns[cIndex];

                    // SingleOrDefault throws if a row holds two cells for one column; a missing
                    // cell yields nothing for that pair, not even expansion markers.
                    var cell = row.Cells.SingleOrDefault(c => c.Column == column.Id);
                    if (cell == null)
                    {
                        continue;
                    }

                    // Column criteria are rebuilt for each row, since they sit inside the row
                    // loop.
                    var columnCriteria = this.CreateCriteria(column.Coordinates, requestElements, CriteriaLocationType.Column, useRestrictedScanMemory);

                    foreach (var rowAxisCriteria in rowCriteria)
                    {
                        foreach (var columnAxisCriteria in columnCriteria)
                        {
                            // Keys are ordered row, column, filter; two row variants and three
                            // column variants give six cell entries for this cell.
                            var compoundCriteria = rowAxisCriteria.Concat(columnAxisCriteria).Concat(filterCriteria);

                            yield return new KeyValuePair<IEnumerable<ReportElementIdentity>, CriteriaResult>(compoundCriteria, new CriteriaResult(cell));

                            // The column marker is yielded once per row variant, column variant
                            // and row, so consumers see the same key many times.
                            if (this.columnAxisHasExpansions)
                            {
                                yield return new KeyValuePair<IEnumerable<ReportElementIdentity>, CriteriaResult>(columnAxisCriteria, CriteriaResult.Column);
                            }
                        }

                        // The row marker is yielded once per row variant for every column that has
                        // a cell.
                        if (this.rowAxisHasExpansions)
                        {
                            yield return new KeyValuePair<IEnumerable<ReportElementIdentity>, CriteriaResult>(rowAxisCriteria, CriteriaResult.Row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one criteria sequence per calendar variant, each prefixed by the identities of
        /// the non-calendar coordinates, or exactly one sequence when there are no variants;
        /// scanDefaults here enables the restricted scan.
        /// </summary>
        private IEnumerable<IEnumerable<ReportElementIdentity>> CreateCriteria(IEnumerable<Coordinate> coordinates, IDictionary<ReportElementIdentity, ReportElementIdentity> requestElements, CriteriaLocationType locationType, bool scanDefaults = false)
        {
            // Replaces an identity with its request-dictionary value when one is keyed by it,
            // otherwise keeps it.
            ReportElementIdentity IdentifyAndRollForward(ReportElementIdentity element)
                => requestElements.TryGetValue(element, out var result) ? result : element;

            var defaultCriteria = Enumerable.Empty<ReportElementIdentity>();
            var result = Enumerable.Empty<IEnumerable<ReportElementIdentity>>();
            var restrictedDefaultScanElementThreshold = this.restrictedDefaultScanElementThreshold;

            foreach (var coordinate in coordinates)
            {
                if (coordinate.ElementType == ElementType.CustomCalculatedCalendarType)
                {
                    // A later calendar coordinate replaces the variants of an earlier one; these
                    // identities are rolled forward only when joined at the end.
                    result = this.calendarConverter.GetCriteria(coordinate.CoordinateElements).Select(s => s.ElementIdentities);
                    continue;
                }

                var type = this.elementTypeFactory.Create(coordinate.ElementType.ToEntityType(), coordinate.EntityId);

                // identities is lazy, so it is enumerated again by HasDefaultsMatch and by the
                // final criteria.
                var identities = coordinate.CoordinateElements.Select(ce => IdentifyAndRollForward(PlanningElementIdentity.CreateIdentity(ce.Id, type, GetReportElementRollupMode(ce.RollupMode))));

                // The element count must strictly exceed the element threshold.
                var greaterThanScanThreshold = coordinate.CoordinateElements.Count > restrictedDefaultScanElementThreshold;

                // Optimized space/time trade-off to include default matching results AND remove defaults from the response
                // if type doesn't match report filters and report size exceeds number of threshold cells
                var orderAndLocationAlignedScan = this.defaultsData.ExcludeDefaultsInResult &&
                                                  scanDefaults &&
                                                  greaterThanScanThreshold &&
                                                  defaultsData.IsRestrictedType(type) &&
                                                  !this.defaultsData.IsRequiredRegisteredType(type);

                // All five conditions must hold: defaults excluded, large report, many elements,
                // restricted type, and not a required registered type.
                if (orderAndLocationAlignedScan)
                {
                    // aligned, remove the type from the global tracking as its not appearing on "this" axis anymore
                    if (locationType == CriteriaLocationType.Row && this.defaultsData.HasDefaultsMatch(rowAxisId, type, identities))
                    {
                        // The matched type is left out of this criteria and unregistered from the
                        // row axis in the shared defaultsData, which later calls then see.
                        this.defaultsData.UnregisterType(rowAxisId, type);
                        continue;
                    }

                    if (locationType == CriteriaLocationType.Column && this.defaultsData.HasDefaultsMatch(columnAxisId, type, identities))
                    {
                        // Same handling for the column axis; coordinates with location None never
                        // reach either branch, so filter identities are always kept.
                        this.defaultsData.UnregisterType(columnAxisId, type);
                        continue;
                    }
                }
 
                defaultCriteria = defaultCriteria.Concat(identities);
            }

            // With no calendar variants the plain identities form the single result.
            if (!result.Any())
            {
                yield return defaultCriteria;

                yield break;
            }

            foreach (var criteria in result)
            {
                // Each calendar variant's identities are rolled forward and appended after the
                // non-calendar ones.
                yield return defaultCriteria.Concat(criteria.Select(IdentifyAndRollForward));
            }
        }

        /// <summary>
        /// Returns the RB adapter rollup mode corresponding to the AP server's enumerated rollup mode.
        /// </summary>
        /// <param name="planningRollupMode">The AP output server's rollup mode value.</param>
        /// <returns>An RB rollup mode value.</returns>
        private static ReportElementRollupMode GetReportElementRollupMode(RollupMode planningRollupMode)
        {
            // Only the two forced modes map across.
            switch (planningRollupMode)
            {
                case RollupMode.ForceRollup:
                    return ReportElementRollupMode.ForceRollup;
                case RollupMode.ForceDrilldown:
                    return ReportElementRollupMode.ForceDrillDown;
            }

            // Any other planning mode, including values not listed, becomes None.
            return ReportElementRollupMode.None;
        }

        private bool IsDefaultCoordinate(Coordinate c)
        {
            // Builds the element type the same way CreateCriteria does and tests whether it
            // belongs to the configured default sets.
            return this.defaultsData.DefaultSets.Contains(this.elementTypeFactory.Create(c.ElementType.ToEntityType(), c.EntityId));
        }

        private enum CriteriaLocationType
        {
            /// <summary>
            /// None marks filter coordinates, which skip the axis-aligned default removal.
            /// </summary>
            None,
            Row,
            Column
        }
    }
}
