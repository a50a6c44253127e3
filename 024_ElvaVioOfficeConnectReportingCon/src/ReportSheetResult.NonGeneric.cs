namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class representing a result retrieved from the server.
    /// </summary>
    public class ReportSheetResult : IReportSheetResult
    {
        /// <summary>
        /// The main <see cref="ReportValueResult"/>.
        /// </summary>
        public ReportValueResult MainValueResult { get; }

        /// <summary>
        /// Gets a value indicating whether all requests on the server were invalid.
        /// </summary>
        public bool HadNoValidRequests => this.MainValueResult?.HadNoValidRequests ?? false;

        /// <summary>
        /// A guid representing the result.
        /// </summary>
        public Guid ResultKey { get; }

        /// <summary>
        /// A sheet request data instance containing information about the value processing performed. 
        /// </summary>
        public ISheetRequestValueProcessingData ValueProcessingData { get; }

        /// <summary>
        /// The <see cref="ReportElementType"/> that need to have closed restrictions.
        /// </summary>
        public IEnumerable<ReportElementType> RestrictedTypes => (this.MainValueResult ?? this.overrideResults.Values.First())?.RequestProperties?.RestrictedTypes ?? Enumerable.Empty<ReportElementType>();

        /// <summary>
        /// Gets the required element type sets.
        /// </summary>
        public IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets { get; }

        private IDictionary<CellAddress, Guid> cellRequestMap;
        private readonly Dictionary<Guid, ReportValueResult> overrideResults;
        private Dictionary<CellAddress, List<ReportMessage>> messages = new Dictionary<CellAddress, List<ReportMessage>>();
        private readonly Dictionary<Guid, IEnumerable<ReportElementIdentity>> defaultsForDefaultTypesUsedOnSheet;

        internal ReportSheetResult(Guid resultKey, ReportValueResult valueResult)
        {
            if (valueResult == null)
            {
                throw new ArgumentNullException(nameof(valueResult));
            }

            this.ResultKey = resultKey;
            this.MainValueResult = valueResult;
            // Messages from the server are wrapped with the result key so each one can be traced
            // back to this result.
            this.AddMessages(valueResult.Messages.Select((ResultMessage m) => new ReportMessage(m, resultKey)));
        }

        internal ReportSheetResult(
            Guid resultKey,
            IEnumerable<ReportValueResult> valueResults,
            ISheetRequestValueProcessingData valueProcessingData,
            IEnumerable<RequiredElementTypeSet> requiredElementTypeSets)
        {
            if (valueResults.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(valueResults));
            }

            foreach (ReportValueResult valueResult in valueResults)
            {
                // With no processing data every result is treated as the main one, so the last
                // result wins and no override results are kept. Otherwise only the result whose
                // RequestId matches MainRequestId becomes main, and the rest are stored by
                // RequestId. Duplicate override RequestIds make Add throw.
                if (valueProcessingData == null || valueResult.RequestId == valueProcessingData.MainRequestId)
                {
                    this.MainValueResult = valueResult;
                }
                else
                {
                    if (this.overrideResults == null)
                    {
                        this.overrideResults = new Dictionary<Guid, ReportValueResult>();
                    }

                    this.overrideResults.Add(valueResult.RequestId, valueResult);
                }
            }

            this.ResultKey = resultKey;
            this.ValueProcessingData = valueProcessingData;
            this.RequiredElementTypeSets = requiredElementTypeSets ?? Enumerable.Empty<RequiredElementTypeSet>();
            this.cellRequestMap = valueProcessingData?.CellRequestLookup;
            this.defaultsForDefaultTypesUsedOnSheet = GetDefaults(valueResults, valueProcessingData);

            this.AddMessages(valueResults.SelectMany(r => r.Messages).Select((ResultMessage m) => new ReportMessage(m, resultKey)));
        }

        /// <summary>
        /// Gets a <see cref="ReportValue"/> based on the specified cell address.
        /// </summary>
        /// <param name="cellAddress">The cell address.</param>
        /// <param name="criteria">The criteria for retrieving the value.</param>
        /// <returns>A <see cref="ReportValue"/> or null.</returns>
        public ReportValue? GetValue(CellAddress cellAddress, ReportElementCriteria criteria)
        {
            // A cell in the request lookup is served by its override result. A mapped RequestId
            // that has no override result makes the indexer throw. Unmapped cells fall back to the
            // main result.
            if (this.cellRequestMap != null && this.cellRequestMap.TryGetValue(cellAddress, out Guid requestId))
            {
                return this.overrideResults[requestId].GetResult(criteria);
            }

            return this.MainValueResult?.GetResult(criteria);
        }

        /// <summary>
        /// Gets the data provider for the instance.
        /// </summary>
        /// <param name="instance">The instance for which to retrieve the data provider for this sheet result.</param>
        public ISheetResultDataProvider GetResultDataProvider(DataInstance instance)
        {
            // Guid.Empty stands for the main request when this result holds only override results.
            var requestId = this.MainValueResult?.RequestId ?? Guid.Empty;

            return new SheetResultDataProvider(requestId, this.cellRequestMap, this.defaultsForDefaultTypesUsedOnSheet, instance);
        }

        /// <summary>
        /// Determines if there is an error at the column/row specified.
        /// </summary>
        /// <param name="address">Cell address.</param>
        /// <param name="cellOnly">Indicates whether to check only the cell or also the row and column.</param>
        /// <returns>True if the cell, or depending on <paramref name="cellOnly"/>, its column or row has an error.</returns>
        public bool HasError(CellAddress address, bool cellOnly)
        {
            bool cellHasError = this.GetMessageList(address.Row, address.Column, false)?.Any(m => m.MessageType == ResultMessageType.Error) ?? false;

            if (cellOnly)
            {
                return cellHasError;
            }

            // Checks stop at the first hit: the cell first, then its row entry (column 0), then
            // its column entry (row 0).
            if (!cellHasError && !(this.GetMessageList(address.Row, 0, false)?.Any(m => m.MessageType == ResultMessageType.Error) ?? false))
            {
                return this.GetMessageList(0, address.Column, false)?.Any(m => m.MessageType == ResultMessageType.Error) ?? false;
            }

            return true;
        }

        /// <summary>
        /// Returns true if the row passed in has errors.
        /// </summary>
        /// <param name="row">Row in question.</param>
        /// <returns>True if the row has errors.</returns>
        public bool HasError(int row)
        {
            return this.GetMessageList(row, 0, false)?.Any(m => m.MessageType == ResultMessageType.Error) ?? false;
        }

        /// <summary>
        /// Gets all messages on the result.
        /// </summary>
        /// <returns>All messages on the result.</returns>
        public IEnumerable<ReportMessage> GetMessages()
        {
            return this.messages.Values.SelectMany(m => m);
        }

        /// <summary>
        /// Retrieves the messages on the result at the cell specified.
        /// </summary>
        /// <param name="row">Row of the cell.</param>
        /// <param name="column">Column of the cell.</param>
        /// <returns>
        /// Messages on the result at the cell specified.
        /// </returns>
        public IEnumerable<ReportMessage> GetMessages(int row, int column)
        {
            var messages = this.GetMessageList(row, column, false);

            return messages ?? Enumerable.Empty<ReportMessage>();
        }

        /// <summary>
        /// Changes the addresses of stored messages based on offsets applied to the locations specified.
        /// </summary>
        /// <param name="offsets">The offsets to apply.</param>
        public void ApplyOffsets(CellAddressCombinedOffsets offsets)
        {
            if (offsets is null)
            {
                throw new ArgumentNullException(nameof(offsets));
            }

            // The map is rebuilt rather than changed in place, because keys cannot be altered
            // while the dictionary is being enumerated.
            Dictionary<CellAddress, List<ReportMessage>> newMessages = new Dictionary<CellAddress, List<ReportMessage>>(this.messages.Count);
            foreach (var address in messages)
            {
                var currentAddrress = address.Key;
                var newAddress = offsets.Apply(currentAddrress);
                // Stored messages are readdressed only when their cell actually moves. Unmoved
                // messages keep their key and are not touched.
                if (currentAddrress != newAddress)
                {
                    foreach (var message in address.Value)
                    {
                        message.ChangeAddress(newAddress);
                    }
                }
                // If two source addresses shift onto the same new address, the later list
                // overwrites the earlier one and those messages are dropped from the map.
                newMessages[newAddress] = address.Value;

            }

            this.messages = newMessages;

            if (this.cellRequestMap != null)
            {
                // The request lookup is shifted with the same offsets, so GetValue keeps sending
                // moved cells to their override result. ToDictionary throws if two cells shift
                // onto one address.
                this.cellRequestMap = this.cellRequestMap.ToDictionary(c => offsets.Apply(c.Key), c => c.Value);
            }
        }

        internal void AddMessage(ReportMessage message)
        {
            var messages = this.GetMessageList(message.Row, message.Column, true);
            messages.Add(message);
        }

        internal void AddMessages(IEnumerable<ReportMessage> messages)
        {
            if (messages == null)
            {
                return;
            }

            var lastAddress = new CellAddress(-1, -1);
            List<ReportMessage> messagesAtAdress = null;

            foreach (var m in messages)
            {
                var message = m;
                var address = new CellAddress(m.Row, m.Column);

                // A message with no cell address is moved to the address held by its LocationTag,
                // if it has one. Untagged addressless messages keep the empty address and are
                // stored under it.
                if (address.IsEmpty)
                {
                    // This may be a message that refers to a location within a Taskpane sheet through its tag
                    var tag = m.Tag as LocationTag;
                    if (tag != null)
                    {
                        address = tag.Address;
                        message = new ReportMessage(m.Message, m.MessageType, tag.SheetKey, tag.Address.Row, tag.Address.Column);
                    }
                }

                // Consecutive messages for the same address reuse the list fetched last time, so a
                // run of messages on one cell costs one dictionary lookup. The starting (-1, -1)
                // address makes sure the first message always fetches a list.
                if (address != lastAddress)
                {
                    lastAddress = address;
                    // The list is looked up by the message's own row and column, not by address.
                    // For a tag-relocated message these are equal, because the rebuilt message
                    // carries the tag's row and column.
                    messagesAtAdress = this.GetMessageList(message.Row, message.Column, true);
                }
                messagesAtAdress?.Add(message);
            }
        }

        /// <summary>
        /// Messages are keyed by (row, column). Column 0 holds row-level messages and row 0 holds
        /// column-level messages, which is how HasError looks up rows and columns.
        /// </summary>
        private List<ReportMessage> GetMessageList(int row, int column, bool addIfNeeded)
        {
            List<ReportMessage> messages;
            var address = new CellAddress(row, column);

            // The non-short-circuit & still runs TryGetValue when addIfNeeded is false, so the
            // lookup always fills messages. A list is created only when the key is absent and the
            // caller asked for one. Otherwise null comes back for a missing address.
            if (!this.messages.TryGetValue(address, out messages) & addIfNeeded)
            {
                messages = new List<ReportMessage>();
                this.messages[address] = messages;
            }

            return messages;
        }

        private static Dictionary<Guid, IEnumerable<ReportElementIdentity>> GetDefaults(IEnumerable<ReportValueResult> valueResults, ISheetRequestValueProcessingData valueProcessingData)
        {
            // Without processing data there are no axes or defaults, so the provider gets no
            // defaults map.
            if (valueResults is null || valueProcessingData == null)
            {
                return null;
            }

            var results = new Dictionary<Guid, IEnumerable<ReportElementIdentity>>();

            var restrictionDefaults = valueProcessingData.GetRestrictedTypeDefaults() ?? Enumerable.Empty<ReportElementIdentity>();
            foreach (var valueResult in valueResults)
            {
                // The HashSet merges the default types used on the row axis and the column axis of
                // this request without duplicates.
                var defaultTypes = new HashSet<ReportElementType>(valueResult.GetDefaultTypesUsedOnAxis(valueProcessingData.RowAxisId).Concat(valueResult.GetDefaultTypesUsedOnAxis(valueProcessingData.ColumnAxisId)));
                IEnumerable<ReportElementIdentity> defaultValues = null;

                // A request that uses no default types is mapped to null rather than to an empty
                // sequence.
                if (defaultTypes.Count > 0)
                {
                    // The query is deferred, so it runs over Defaults and restrictionDefaults each
                    // time it is enumerated. Defaults from both sources are kept only for the
                    // element types this request actually used.
                    defaultValues = valueProcessingData.Defaults.Concat(restrictionDefaults).Where(d => defaultTypes.Contains(d.ElementType));
                }

                results.Add(valueResult.RequestId, defaultValues);
            }

            return results;

        }
    }
}
