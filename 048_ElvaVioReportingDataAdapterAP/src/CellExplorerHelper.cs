using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Builds a request for a link that drills into the data behind one report cell, using the
    /// elements that make up that cell.
    /// </summary>
    internal class CellExplorerHelper
    {
        private const string DebugOutputSubdirectory = "CellExplorer";
        private readonly Dictionary<ReportElementType, ReportElement> typeToElement;
        private AccountElement account;
        private LevelElement level;
        private VersionElement version;
        private ReportCalendarElement time;
        private CurrencyElement currency;
        private readonly IPlanningElementTypeFactory elementTypeFactory;
        private readonly AdapterSettings adapterSettings;

        internal CellExplorerHelper(IEnumerable<ReportElement> elements, IPlanningElementTypeFactory elementTypeFactory, AdapterSettings adapterSettings)
        {
            // ToDictionary throws if two elements share an element type, so each cell may have
            // only one element per type.
            this.typeToElement = elements.ToDictionary(e => e.Id.ElementType);

            this.elementTypeFactory = elementTypeFactory ?? throw new ArgumentNullException(nameof(elementTypeFactory));
            this.adapterSettings = adapterSettings ?? throw new ArgumentNullException(nameof(adapterSettings));
        }

        internal async Task<CellExplorerResult> CreateCellExplorerUri(IPlanningDataProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            var validationResult = this.ValidateParameters();
            if (validationResult != null)
            {
                return validationResult;
            }

            var request = this.CreateCellExplorerUrlRequest();

            var requestId = Guid.NewGuid();
            DebugHelper.Serialize(requestId, request, DebugOutputSubdirectory, this.adapterSettings);

            CellExplorerUrlResponse response = null;
            try
            {
                // CancellationToken.None means this request cannot be cancelled once sent.
                response = await provider.SubmitAsync(request, CancellationToken.None).ConfigureAwait(false);
                DebugHelper.Serialize(requestId, response, DebugOutputSubdirectory, this.adapterSettings);
            }
            catch (PlanningClientException ex) when (ex.MessageKey == "Missing-argument")
            {
                // The response stays null in this case, so CreateResult reports failure with no
                // message.
                Logger.WriteInformation("Couldn't create cell explorer URI: missing argument.");
            }

            return CellExplorerHelper.CreateResult(response);
        }

        /// <summary>
        /// Sets the element fields as a side effect, and CreateCellExplorerUrlRequest relies on
        /// them. It returns null when the cell has everything needed.
        /// </summary>
        private CellExplorerResult ValidateParameters()
        {
            if (this.typeToElement.TryGetValue(this.elementTypeFactory.AccountElementType, out var tmpAccount))
            {
                this.account = (AccountElement)tmpAccount;
            }
            if (this.typeToElement.TryGetValue(this.elementTypeFactory.LevelElementType, out var tmpLevel))
            {
                this.level = (LevelElement)tmpLevel;
            }
            if (this.typeToElement.TryGetValue(this.elementTypeFactory.VersionElementType, out var tmpVersion))
            {
                this.version = (VersionElement)tmpVersion;
            }
            if (this.typeToElement.TryGetValue(this.elementTypeFactory.TimeElementType, out var tmpTime))
            {
                this.time = (ReportCalendarElement)tmpTime;
            }
            if (this.typeToElement.TryGetValue(this.elementTypeFactory.CurrencyElementType, out var tmpCurrency))
            {
                this.currency = (CurrencyElement)tmpCurrency;
            }

            // Currency is optional.
            if (this.account == null || this.level == null || this.version == null || this.time == null)
            {
                return new CellExplorerResult(false, Strings.CellExplorerElementNotFound);
            }

            return null;
        }

        private static CellExplorerResult CreateResult(CellExplorerUrlResponse response)
        {
            if (response == null)
            {
                return new CellExplorerResult(false);
            }

            if (response.Success)
            {
                // Output.Url must be an absolute URI, or the Uri constructor throws.
                return new CellExplorerResult(new Uri(response.Output.Url));
            }

            var message = response.Messages.FirstOrDefault();
            if (message?.Key.Equals("Missing-argument", StringComparison.Ordinal) == true)
            {
                return new CellExplorerResult(false, Strings.CellExplorerElementNotFound);
            }

            // This should never happen unless there are major problems with the data, such as the invalid data being sent.
            // The exceptions from the planning client layer should catch everything else.
            Logger.WriteError(message.Key + " error was returned attempting to explore the cell: " + message.Text);
            return new CellExplorerResult(false);
        }

        private CellExplorerUrlRequest CreateCellExplorerUrlRequest()
        {
            var request = new CellExplorerUrlRequest
            {
                Parameters = new CellExplorerUrlParameters()
            };

            // Each element id is cast to its planning identity, which assumes every element came
            // from this adapter.
            request.Parameters.AccountId = ((PlanningElementIdentity)this.account.Id).Id;

            var levelIdentity = (PlanningElementIdentity)this.level.Id;
            request.Parameters.LevelId = levelIdentity.Id;

            request.Parameters.VersionId = ((PlanningElementIdentity)this.version.Id).Id;

            // An uncategorized level is sent as a rollup across levels.
            request.Parameters.IsLevelRollup = levelIdentity.IsUncategorized ? YesNo.Yes : YesNo.No;

            // Advanced Planning's copy operation returns an unexpected error if a null/empty string
            // is passed to the currency ID parameter, so if the currency element is null we should
            // just omit the currency ID node altogether.
            if (this.currency != null)
            {
                request.Parameters.CurrencyId = ((PlanningElementIdentity)this.currency.Id).Id;
            }

            CellExplorerHelper.InitializeTime(this.time, request.Parameters);

            // A cube account only refers to a pool of accounts from which one will be chosen using the
            // shown attributes and dimension values. Do not pass any attribute or dimension values for
            // cube accounts—passing those in will cause incorrect behavior.
            var isCubeAccount = this.account.AccountClass == AccountElement.AccountClassType.Cube ||
                this.account.AccountDataEntryType == AccountDataEntryType.Cube;

            this.InitializeAttributesAndDimensions(request, isCubeAccount);

            return request;
        }

        private static void InitializeTime(ReportCalendarElement time, CellExplorerUrlParameters parameters)
        {
            var planningCalendarElementIdentity = (PlanningCalendarElementIdentity)time.Id;
            parameters.TimeId = planningCalendarElementIdentity.Id;
        }

        private void InitializeAttributesAndDimensions(CellExplorerUrlRequest request, bool isCubeAccount)
        {
            // The data adapter's API forces us to include all dimensions and attributes in the cell
            // explorer request. It doesn't understand when some are omitted. To include a dimension
            // or attribute as part of the query, prefix its value ID with "p" or "R" as appropriate.
            foreach (var planningElement in this.typeToElement.Select(t => t.Value).OfType<PlanningElement>().
                Where(e => e is DimensionElement || e is AttributeElement))
            {
                var planningElementIdentity = (PlanningElementIdentity)planningElement.Id;
                var elementTypeIdentity = (PlanningElementTypeIdentity)planningElementIdentity.PlanningElementType.Id;

                var id = elementTypeIdentity.EntityId;
                var dimension = planningElement as DimensionElement;
                var isCubeAndDimension = dimension != null && isCubeAccount;
                var dimensionHasChildren = dimension?.HasChildren ?? false;
                var valueId = CellExplorerHelper.GetStringToRepresentAttributeOrDimension(id, planningElementIdentity.Id, planningElement.PlanningElementIdentity.IsUncategorized, isCubeAndDimension, dimensionHasChildren);

                if (!string.IsNullOrEmpty(valueId))
                {
                    switch (elementTypeIdentity.EntityType)
                    {
                        case EntityType.AccountAttribute:
                            request.AccountAttributes.Add(
                                new CellExplorerAttribute
                                {
                                    AttributeId = id,
                                    AttributeValueId = valueId
                                });
                            break;
                        case EntityType.Dimension:
                            request.Dimensions.Add(
                                new CellExplorerDimension
                                {
                                    DimensionId = id,
                                    DimensionValueId = valueId
                                });
                            break;
                        case EntityType.DimensionAttribute:
                            request.DimensionAttributes.Add(
                                new CellExplorerAttribute
                                {
                                    AttributeId = id,
                                    AttributeValueId = valueId
                                });
                            break;
                        case EntityType.LevelAttribute:
                            request.LevelAttributes.Add(
                                new CellExplorerAttribute
                                {
                                    AttributeId = id,
                                    AttributeValueId = valueId
                                });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Rules for uncategorized values: a value id of "0" gives the type id with a "P" prefix
        /// for a cube dimension, otherwise a "w" prefix; any other value id gets a "p" prefix, or
        /// no prefix for a cube dimension. For example, a non-cube uncategorized value "12" becomes
        /// "p12".
        /// </summary>
        public static string GetStringToRepresentAttributeOrDimension(string id, string valueId, bool isUncategorized, bool isCubeAndDimension, bool dimensionHasChildren)
        {
            if (isUncategorized)
            {
                if (valueId.Equals("0", StringComparison.Ordinal))
                {
                    var prefix = isCubeAndDimension ? "P" : "w";
                    return prefix + id;
                }

                // Dimensions and attributes with specific values are given non-zero value IDs, as are attributes
                // around (not in) dimension children. "p" means include this dimension's value ID in the query.
                var otherPrefix = isCubeAndDimension ? string.Empty : "p";
                return otherPrefix + valueId;
            }

            // If this account is part of a cube account, do not append a prefix to
            // a zero value ID as doing so will cause incorrect data to be returned.
            // A zero value for a dimension will be translated into an empty string
            // if this account isn't a cube account.
            if (valueId.Equals("0", StringComparison.Ordinal))
            {
                // An empty result makes the caller leave this element out of the request.
                return string.Empty;
            }

            // If this is a cube account, any dimension that has children must be shown because the
            // cube account refers to multiple its ancestors' dimension values which are selected at
            // query time.
            var prefix2 = isCubeAndDimension && dimensionHasChildren ? "R" : string.Empty;
            return prefix2 + valueId;
        }
    }
}
