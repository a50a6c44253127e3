#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Encapsulates the result of <see cref="ISheetRequestValueProcessingData"/> after execution.
    /// </summary>
    public class SheetResultDataProvider : ISheetResultDataProvider
    {
        private readonly IDictionary<CellAddress, Guid>? cellRequestMap;
        private readonly Dictionary<Guid, ReportCriteria?>? defaultsForDefaultTypesOnSheet;
        /// <summary>
        /// Guid.Empty means there is no fallback request, and unmapped cells get no defaults.
        /// </summary>
        private readonly Guid defaultRequestId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetResultDataProvider"/> class using the specified parameters.
        /// </summary>
        /// <param name="defaultRequestId">If a valid Id, represents the request id of any cell not explicitly mapped in <paramref name="cellRequestMap"/>. 
        /// Set to <see cref="Guid.Empty"/> if there are no requests without explicit cell location.
        /// </param>
        /// <param name="cellRequestMap">Maps cell addresses of each report cell that contains a formula to the <see cref="Guid"/> Identity of the <see cref="ReportCriteria"/> used to calculate it. 
        /// If <paramref name="defaultRequestId"/> is specified, cells not explicitly mapped will use the criteria for the Request with the default Id. 
        /// The <paramref name="cellRequestMap" /> is only populated with request Ids that have defaults required for nested reporting. 
        /// This is the most efficient means because many reports do not have nested reporting.
        /// </param>
        /// <param name="defaultsForDefaultTypesOnSheet">Maps the request Identity to an enumeration of <see cref="ReportElementIdentity"/> for each request that uses any <see cref="DefaultsPlaceholder"/>.</param>
        /// <param name="instance">The data instance.</param>
        internal SheetResultDataProvider(Guid defaultRequestId, IDictionary<CellAddress, Guid>? cellRequestMap, IDictionary<Guid, IEnumerable<ReportElementIdentity>>? defaultsForDefaultTypesOnSheet, DataInstance instance)
        {
            this.cellRequestMap = cellRequestMap;
            // When the argument is null or empty, the field stays null, and GetRequiredDefaults
            // then returns null for every cell without any lookup. A request whose identity list
            // is null or empty maps to a null criteria, so its cells also get no defaults.
            this.defaultsForDefaultTypesOnSheet = !defaultsForDefaultTypesOnSheet.IsNullOrEmpty() // If placeholders were not found in requests, then we do not have to fill any defaults and we pass null instead of an empty dictionary.
                ? defaultsForDefaultTypesOnSheet.ToDictionary(d => d.Key, d => d.Value.IsNullOrEmpty() ? null : new ReportCriteria(instance, d.Value))
                : null;
            this.defaultRequestId = defaultRequestId;
        }

        /// <summary>If present in criteria, indicates that defaults are to be placed in a specified cell.</summary>
        /// <param name="cellAddress">Used to find if any defaults were required when inserting the result of a cell specified by <paramref name="cellAddress"/>, and thus update the Report Criteria on the Sheet appropriately.</param>
        /// <returns>ReportCriteria for this cell, or null because no defaults were found or the <paramref name="cellAddress"/> has no Report Result associated with it.</returns>
        public ReportCriteria? GetRequiredDefaults(CellAddress cellAddress)
        {
            // Has defaults been found on this sheet.
            if (this.defaultsForDefaultTypesOnSheet == null)
            {
                return null;
            }

            // An explicit cell mapping always wins over the default request, even when that
            // mapping leads to null defaults.
            if (this.cellRequestMap != null && this.cellRequestMap.TryGetValue(cellAddress, out var requestId))
            {
                // The dictionary indexer throws KeyNotFoundException if the mapped request has no
                // entry in the defaults map. Every mapped request id is expected to be a key
                // there.
                return this.defaultsForDefaultTypesOnSheet[requestId];
            }
            else if (defaultRequestId != Guid.Empty)
            {
                // For the fallback id, if the default request has no defaults entry,
                // null is returned.
                return this.defaultsForDefaultTypesOnSheet.TryGetValue(defaultRequestId, out var defaultCriteria) ? defaultCriteria : null;
            }

            return null;
        }

        /// <summary>
        /// Determines whether defaults resolve inside of formula results and need post processing inside cells.
        /// </summary>
        /// <param name="cellAddress">Cell to evaluate.</param>
        /// <returns>True if defaults resolve inside of formula results and need post processing inside cells; otherwise, false.</returns>
        public bool ShouldIncludeDefaults(CellAddress cellAddress)
        {
            // Only explicitly mapped cells need post processing. Cells covered only by the default
            // request return false, even though GetRequiredDefaults may give them defaults.
            return this.cellRequestMap?.ContainsKey(cellAddress) ?? false;
        }
    }
}
