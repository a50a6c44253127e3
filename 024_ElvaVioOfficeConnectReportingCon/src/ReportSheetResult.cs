using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents a result from a report calculation for a single sheet.
    /// </summary>
    /// <typeparam name="TValue">The type of the value being returned.</typeparam>
    public class ReportSheetResult<TValue> : IReportSheetResult<TValue>, IReportSheetRequiredTypesResult
    {
        /// <summary>
        /// Maps a cell to the request whose result overrides the main one for that cell. Null when
        /// there is no processing data, and rebuilt whenever offsets are applied.
        /// </summary>
        private IDictionary<CellAddress, Guid> cellRequestMap;
        /// <summary>
        /// Keyed by request ID. It is created only when some result is not the main request, so it
        /// may stay null.
        /// </summary>
        private readonly Dictionary<Guid, ReportResult<TValue>> overrideResults;
        private readonly Dictionary<Guid, IEnumerable<ReportElementIdentity>> defaultsForDefaultTypesUsedOnSheet;
        /// <summary>
        /// Messages grouped by cell. A row-level entry has column 0 and a column-level entry has
        /// row 0, which is how HasError looks them up.
        /// </summary>
        private Dictionary<CellAddress, List<ReportMessage>> messages = new Dictionary<CellAddress, List<ReportMessage>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSheetResult{TValue}"/> class.
        /// </summary>
        /// <param name="resultKey">The key used to retrieve the result.</param>
        /// <param name="valueResult">The value result set for the request.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="valueResult"/> is null.
        /// </exception>
        internal ReportSheetResult(Guid resultKey, ReportResult<TValue> valueResult)
        {
            // The message consolidation below reads valueResult.Messages, so a null result is
            // rejected here first.
            if (valueResult == null) throw new ArgumentNullException(nameof(valueResult));
            this.ResultKey = resultKey;
            this.MainValueResult = valueResult;

            // We need to keep track of messages at the sheet level. This will consolidate in one place the messages for a sheet.
            AddMessages(valueResult.Messages.Select(m => new ReportMessage(m, resultKey)));
        }

        /// <summary>
        /// Sorts each result into either the main result or an override result, keyed by its
        /// RequestId.
        /// </summary>
        internal ReportSheetResult(Guid resultKey, IEnumerable<ReportResult<TValue>> valueResults, ISheetRequestValueProcessingData valueProcessingData, IEnumerable<RequiredElementTypeSet> requiredElementTypeSets)
        {
            if (valueResults.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", nameof(valueResults));

            foreach (var valueResult in valueResults)
            {
                // With no processing data, every result counts as main, so the last one in the
                // sequence wins.
                if (valueProcessingData == null || valueResult.RequestId == valueProcessingData.MainRequestId)
                {
                    this.MainValueResult = valueResult;
                }
                else
                {
                    if (this.overrideResults == null) this.overrideResults = new Dictionary<Guid, ReportResult<TValue>>();
                    // Add throws if two results share a RequestId.
                    this.overrideResults.Add(valueResult.RequestId, valueResult);
                }
            }

            this.ResultKey = resultKey;
            this.ValueProcessingData = valueProcessingData;
            this.RequiredElementTypeSets = requiredElementTypeSets ?? Enumerable.Empty<RequiredElementTypeSet>();
            this.cellRequestMap = valueProcessingData?.CellRequestLookup;

            // This runs after the loop so that the defaults cover both the main and override
            // results.
            this.defaultsForDefaultTypesUsedOnSheet = GetDefaults(valueResults, valueProcessingData);

            // We need to keep track of messages at the sheet level. This will consolidate in one place the messages for a sheet.
            AddMessages(valueResults.SelectMany(r => r.Messages).Select(m => new ReportMessage(m, resultKey)));
        }

        /// <summary>
        /// Gets the result set for the main value for the sheet.
        /// </summary>
        public ReportResult<TValue> MainValueResult { get; }

        /// <inheritdoc />
        public bool HadNoValidRequests { get { return MainValueResult?.HadNoValidRequests ?? false; } }

        /// <inheritdoc />
        public Guid ResultKey { get; }

        /// <inheritdoc />
        public ISheetRequestValueProcessingData ValueProcessingData { get; }

        /// <inheritdoc />
        public IEnumerable<ReportElementType> RestrictedTypes { get { return (this.MainValueResult ?? this.overrideResults.Values.First())?.RequestProperties?.RestrictedTypes ?? Enumerable.Empty<ReportElementType>(); } }

        /// <inheritdoc />
        public IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets { get; }

        /// <inheritdoc />
        public TValue GetValue(CellAddress cellAddress, ReportElementCriteria criteria)
        {
            // A mapped cell reads from its override result. This throws if the mapped request ID
            // has no result in overrideResults.
            if (cellRequestMap != null && cellRequestMap.TryGetValue(cellAddress, out var requestId))
            {
                return this.overrideResults[requestId].GetResult(criteria);
            }

            if (this.MainValueResult != null)
            {
                return this.MainValueResult.GetResult(criteria);
            }

            // Reached only when there is neither an override mapping nor a main result.
            return default;
        }

        /// <summary>
        /// Gets a data provider for the sheet results.
        /// </summary>
        /// <param name="instance">The instance to get the result from.</param>
        /// <returns>An ISheetResultDataProvider object.</returns>
        public ISheetResultDataProvider GetResultDataProvider(DataInstance instance)
        {
            // Guid.Empty is passed when no main result exists.
            return new SheetResultDataProvider(MainValueResult?.RequestId ?? Guid.Empty, cellRequestMap, defaultsForDefaultTypesUsedOnSheet, instance);
        }

        /// <inheritdoc />
        public bool HasError(CellAddress address, bool cellOnly)
        {
            // Checks the cell's own messages first. When cellOnly is true this answer is final.
            var cellResult = this.GetMessageList(address.Row, address.Column) != null && this.GetMessageList(address.Row, address.Column).Any(m => m.MessageType == ResultMessageType.Error);
            if (cellOnly) return cellResult;

            // If the cell has no error, check the row-level messages and then the column-level messages
            var globalResult = cellResult ? true : this.GetMessageList(address.Row, 0) != null && this.GetMessageList(address.Row, 0).Any(m => m.MessageType == ResultMessageType.Error);
            // If neither the cell nor its row has an error, the result depends only on the
            // column-level entry (row 0).
            if (!globalResult)
            {
                return this.GetMessageList(0, address.Column) != null && this.GetMessageList(0, address.Column).Any(m => m.MessageType == ResultMessageType.Error);
            }

            return globalResult;
        }

        /// <inheritdoc />
        public bool HasError(int row)
        {
            return this.GetMessageList(row, 0) != null && this.GetMessageList(row, 0).Any(m => m.MessageType == ResultMessageType.Error);
        }

        /// <inheritdoc />
        public IEnumerable<ReportMessage> GetMessages()
        {
            return this.messages.Values.SelectMany(m => m);
        }

        /// <inheritdoc />
        public IEnumerable<ReportMessage> GetMessages(int row, int column)
        {
            return this.GetMessageList(row, column) ?? Enumerable.Empty<ReportMessage>();
        }

        /// <summary>
        /// Moves every message, and each cell-to-request mapping, to its shifted address.
        /// </summary>
        public void ApplyOffsets(CellAddressCombinedOffsets offsets)
        {
            if (offsets == null) throw new ArgumentNullException(nameof(offsets));

            // A new map is built rather than editing keys in place, because a dictionary cannot be
            // changed while it is being enumerated.
            Dictionary<CellAddress, List<ReportMessage>> newMessages = new Dictionary<CellAddress, List<ReportMessage>>(messages.Count);

            foreach (var kvp in messages)
            {
                var oldAddress = kvp.Key;
                var newAddress = offsets.Apply(oldAddress);

                // Messages carry their own address, so it is changed to match the new key. Unmoved
                // cells skip this.
                if (oldAddress != newAddress)
                {
                    // Update the addresses of all these messages to the new address
                    foreach (var oldMessage in kvp.Value)
                    {
                        oldMessage.ChangeAddress(newAddress);
                    }
                }

                // If two old addresses shift onto the same new address, the later list replaces
                // the earlier one.
                newMessages[newAddress] = kvp.Value;
            }

            messages = newMessages;

            // update cellRequestMap to reflect new addresses
            if (cellRequestMap != null)
            {
                // ToDictionary throws if two old addresses map to the same new address.
                cellRequestMap = cellRequestMap.ToDictionary(c => offsets.Apply(c.Key), c => c.Value);
            }
        }

        internal void AddMessage(ReportMessage message)
        {
            var list = GetMessageList(message.Row, message.Column, addIfNeeded: true);
            list.Add(message);
        }

        /// <summary>
        /// Groups consecutive messages that share an address, so the list is looked up only when
        /// the address changes.
        /// </summary>
        internal void AddMessages(IEnumerable<ReportMessage> messages)
        {
            if (messages == null) return;

            // (-1, -1) is used so that it differs from the address of the first message.
            var currentAddress = new CellAddress(-1, -1);
            List<ReportMessage> currentMessageList = null;
            foreach (var m in messages)
            {
                var message = m;
                // track the address based on that which was provided by the message, or sometimes in the Tag
                var newAddress = new CellAddress(m.Row, m.Column);

                // If we don't have the address we need from the message, see if it's in the Tag
                if (newAddress.IsEmpty
                    && m.Tag is LocationTag tag)
                {
                    newAddress = tag.Address;
                    message = new ReportMessage(m.Message, m.MessageType, tag.SheetKey, tag.Address.Row, tag.Address.Column);
                }

                if (newAddress != currentAddress)
                {
                    currentAddress = newAddress;
                    currentMessageList = GetMessageList(message.Row, message.Column, addIfNeeded: true);
                }

                // addIfNeeded is true, so the list is never null here.
                currentMessageList?.Add(message);
            }
        }

        private List<ReportMessage> GetMessageList(int row, int column, bool addIfNeeded = false)
        {
            var key = new CellAddress(row, column);
            // When the list is not found and addIfNeeded is false, the result is null, which
            // callers check for.
            if (!this.messages.TryGetValue(key, out List<ReportMessage> response) && addIfNeeded)
            {
                response = new List<ReportMessage>();
                this.messages[key] = response;
            }
            return response;
        }

        private static Dictionary<Guid, IEnumerable<ReportElementIdentity>> GetDefaults(IEnumerable<ReportResult<TValue>> valueResults, ISheetRequestValueProcessingData valueProcessingData)
        {
            // Returns null when there is no processing data. The provider then receives no
            // defaults.
            if (valueResults == null || valueProcessingData == null) return null;
            var defaults = new Dictionary<Guid, IEnumerable<ReportElementIdentity>>();

            var restrictedTypeDefaults = valueProcessingData.GetRestrictedTypeDefaults() ?? Enumerable.Empty<ReportElementIdentity>(); 
            foreach (var result in valueResults)
            {
                // A HashSet is used so that a type used on both the row and column axes is counted
                // once.
                var defaultTypes = new HashSet<ReportElementType>(result.GetDefaultTypesUsedOnAxis(valueProcessingData.RowAxisId)
                    .Concat(result.GetDefaultTypesUsedOnAxis(valueProcessingData.ColumnAxisId)));

                IEnumerable<ReportElementIdentity> sheetDefaults = null;
                if (defaultTypes.Count > 0)
                {
                    // The defaults are filtered to only those types the result used as defaults on
                    // the sheet axes. This sequence is lazy, so it is evaluated each time it is
                    // read.
                    sheetDefaults = valueProcessingData.Defaults.Concat(restrictedTypeDefaults).Where(d => defaultTypes.Contains(d.ElementType));
                }

                // A result with no default types is stored with null rather than an empty
                // sequence.
                defaults.Add(result.RequestId, sheetDefaults);
            }

            return defaults;
        }
    }
}
