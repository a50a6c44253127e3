using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Dimension = ElvaVio.Planning.Client.Dimension;
using DimensionResponse = ElvaVio.Planning.Client.DimensionResponse;
using SecuredDimension = ElvaVio.Planning.Client.SecuredDimension;
using SecuredDimensionType = ElvaVio.Planning.Client.SecuredDimensionType;
using System.Linq;
using System.Collections.Generic;
using DimensionValue = ElvaVio.Planning.Client.DimensionValue;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Gets the element tree for dimension elements.
    /// </summary>
    public class DimensionProvider : PlanningElementProvider
    {
        /// <summary>
        /// Must stay equal to DimensionElement's TypeElementId so that the root uncategorized entry
        /// and the type element use the same id.
        /// </summary>
        private const string TypeElementId = "0";

        private readonly int adapterId;

        /// <summary>
        /// Shared-hierarchy elements keyed by value id. It is created on the first top-level
        /// hierarchy and reset to null after every dimension, so sharing never crosses dimensions.
        /// </summary>
        private Dictionary<string, IReportElement<EntityIdentity>> elementLookup;
        private Dictionary<string, IReportElement<EntityIdentity>> uncategorizedElementLookup;

        /// <summary>
        /// Counted across all dimensions and reset at the start of each tree, so the flag on the root
        /// reports more than one top-level hierarchy anywhere in the tree.
        /// </summary>
        private int topLevelHierarchyCount;

        /// <summary>
        /// Construct a new DimensionProvider
        /// </summary>
        /// <param name="provider">The data provider used to perform the get operation.</param>
        /// <param name="elementFactory">The element factory used to construct dimension elements.</param>
        /// <param name="sortOrder">ElementsProvider sort order</param>
        public DimensionProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder, int adapterId)
            : this(provider, elementFactory, Strings.DimensionsGroupName, sortOrder, adapterId)
        {
            this.adapterId = adapterId;
        }

        public DimensionProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string rootElementName, int sortOrder, int adapterId)
            : base(provider, elementFactory, rootElementName, sortOrder)
        {
            this.adapterId = adapterId;
        }

        /// <summary>
        /// Asynchronously gets the tree of dimension elements.
        /// </summary>
        /// <param name="dataInstance">The data instance that the elements are sourced from.</param>
        /// <param name="cancellationToken">Cancellation token for task.</param>
        /// <returns>The task representing the pending operation. The result of the task is an object describing dimensions and their hierarchy</returns>
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new System.ArgumentNullException("dataInstance");
            }
            var apiRequest = new DimensionRequest() { Uncategorized = true, IncludeAttributes = false, IsInternalCallForDisplayName = true};
            
            // A null response yields a null tree rather than an empty root, so callers must handle
            // null.
            DimensionResponse apiResponse = await this.PlanningDataProvider.SubmitAsync(apiRequest, cancellationToken, true /*requiresApplicationSession*/).ConfigureAwait(false);
            if (apiResponse == null)
            {
                return null;
            }
            this.ProcessMessages(apiResponse);

            ReportElementGroup root_element = new ReportElementGroup(new StringEntityIdentity("Dimension.GroupId"), this.RootElementName);
            ReportElementNode root_node = new ReportElementNode(root_element);
            this.topLevelHierarchyCount = 0;
            var dimensions = await this.GetSecuredDimensionsAsync(dataInstance, cancellationToken).ConfigureAwait(false);
            // Dimensions of time type are marked restricted. The same flag is also passed down as
            // the default flag for their values.
            var timeDimensions = new HashSet<string>(dimensions.Where(d => d.DimensionType == SecuredDimensionType.Time).Select(d => d.Id));

            foreach (Dimension dimension in apiResponse.Output.Dimensions)
            {
                var entityId = new PlanningElementTypeIdentity(EntityType.Dimension, dimension.Id);

                
                bool isRestricted =  timeDimensions.Contains(dimension.Id);

                PlanningElementType type;
                var properties = new ReportElementTypeProperties
                {
                    IsRestricted = isRestricted,
                    PreventMultiplePerCoordinate = !dimension.AllowRollup,
                    IsFilterOnly = dimension.FilterOnly
                };
                // A required dimension carries a fresh Guid and a message naming the dimension,
                // which the set info reports when the type is left undefined.
                if (dimension.IsRequired)
                {
                    var info = new RequiredElementTypeSetInfo(Guid.NewGuid(), string.Format(CultureInfo.CurrentCulture, Strings.RequiredDimensionTypeMustBeDefined, dimension.Name));
                    type = new PlanningElementType(entityId, GetUniqueTypeName(dimension.Name, EntityType.Dimension), adapterId, info, properties);
                }
                else
                {
                    type = new PlanningElementType(entityId, GetUniqueTypeName(dimension.Name, EntityType.Dimension), adapterId, properties);
                }
                

                ReportElementNode type_node;
                // Only dimensions that allow rollup get a selectable type element; the others get
                // a group node that cannot be added to the report.
                if (dimension.AllowRollup)
                {
                    type_node = AppendChild(
                                            root_node,
                                            new DimensionElement(dimension, type));
                }
                else
                {
                    //We still need to add the type for dimension which doesn't allow rollup
                    var attributes = new ReportElementTypeGroup(entityId, dimension.Name, dimension.FilterOnly);

                    //And set option to append to false
                    attributes.CanAddToTheReport = false;

                    type_node = AppendChild(root_node,
                                            attributes);
                }
                foreach (DimensionValue element in dimension.DimensionValues)
                {
                    // Sets up the shared lookup before AddChildren runs for a top-level value.
                    if (element.IsTopLevelHierarchy)
                    {
                        if (elementLookup == null)
                        {
                            this.elementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();
                        }

                        this.topLevelHierarchyCount++;
                    }

                    // isRestricted goes in as isDefault, so every top-level value of a time
                    // dimension is marked default.
                    this.AddChildren(type, type_node, element, dimension.Id, element.IsTopLevelHierarchy, isRestricted);
                }

                if (dimension.HasUncategorized)
                {
                    this.AppendUncategorizedChild(type_node, dimension.Id, dimension.Name, dimension.ShortName, null, null, type, true, dimension.HasUncategorizedAsDefault);
                }

                // Both lookups are cleared here so that the next dimension starts empty and
                // creates them again only if it needs them.
                this.elementLookup = null;
                this.uncategorizedElementLookup = null;
            }

            root_node.HasMultipleTopLevelHierarchies = this.topLevelHierarchyCount > 1;

            return root_node;
        }

        /// <summary>
        /// Adds the dimension value and its children to the specified node.
        /// </summary>
        /// <param name="dimensionType">The type of the dimension the value belongs to.</param>
        /// <param name="parentNode">The node to add the dimension value to.</param>
        /// <param name="dimensionValue">The dimension value to add.</param>
        /// <param name="dimensionId">The ID of the dimension.</param>
        /// <param name="reuseElements">Indicates whether elements are shared between hierarchies.</param>
        /// <param name="isDefault">Indicates whether the element is a default element.</param>
        private void AddChildren(PlanningElementType dimensionType, ReportElementNode parentNode, DimensionValue dimensionValue, string dimensionId, bool reuseElements, bool isDefault = false)
        {
            // Reused elements are appended under several parents as the same instance, so one
            // element can sit in more than one branch.
            IReportElement<EntityIdentity> element;

            if (reuseElements && this.elementLookup == null)
            {
                this.elementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();
            }

            if (!(reuseElements && this.elementLookup.TryGetValue(dimensionValue.Id, out element)))
            {
                if (dimensionValue.IsUncategorized)
                {
                    // Uncategorized values get an id built from both the dimension id and the
                    // value id instead of the raw value id.
                    string id = DimensionProvider.GetUncategorizedElementId(dimensionId, dimensionValue.Id);
                    element = new DimensionElement(id, dimensionValue.Name, dimensionValue.ShortName, dimensionValue.DisplayName, dimensionValue.Code, dimensionType, true);
                }
                else
                {
                    element = new DimensionElement(dimensionValue, dimensionType);
                }

                ((DimensionElement)element).IsDefault = isDefault || dimensionValue.IsDefault;

                if (reuseElements)
                {
                    this.elementLookup.Add(dimensionValue.Id, element);
                }
            }

            ReportElementNode nextParentNode = DimensionProvider.AppendChild(parentNode, element);

            foreach (DimensionValue childDimensionValue in dimensionValue.DimensionValues)
            {
                this.AddChildren(
                    dimensionType,
                    nextParentNode,
                    childDimensionValue,
                    dimensionId,
                    reuseElements || childDimensionValue.IsTopLevelHierarchy,
                    false);
            }

            //Append child uncategorized, we need to uncategorized for every branch
            if (dimensionValue.HasUncategorized)
            {
                // Created lazily because AppendUncategorizedChild reads it without a null check
                // when reuse is on.
                if (reuseElements && this.uncategorizedElementLookup == null)
                {
                    this.uncategorizedElementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();
                }

                this.AppendUncategorizedChild(nextParentNode, dimensionValue.Id, dimensionValue.Name, dimensionValue.ShortName, dimensionValue.DisplayName, dimensionValue.Code, dimensionType, false, false, reuseElements);
            }
        }

        /// <summary>
        /// With reuse on, the uncategorized entry for a parent id is created once and shared by
        /// every branch where that parent appears.
        /// </summary>
        private void AppendUncategorizedChild(ReportElementNode parentNode, string parentId, string parentName, string parentShortName, string parentDisplayName, string parentCode, PlanningElementType parentType, bool isRoot, bool hasUncategorizedAsDefault, bool reuseElements = false)
        {
            // for root, we use "0" as parent id because it doesn't have one.
            string id = isRoot ? TypeElementId : parentId;

            IReportElement<EntityIdentity> element;
            if (!reuseElements || !this.uncategorizedElementLookup.TryGetValue(id, out element))
            {
                string uncategorizedElementName = GetUncategorizedName(parentName, isRoot);
                string uncategorizedElementShortName = GetUncategorizedName(parentShortName, isRoot);
                string uncategorizedDisplayElementName = null;

                // A display name exists only when the parent had one; otherwise DisplayName falls
                // back to the formatted name.
                if(parentDisplayName != null)
                {
                    uncategorizedDisplayElementName = string.Format(CultureInfo.InvariantCulture, Strings.UncategorizedElementNameFormat, parentDisplayName);
                }

                // A root call with an empty dimension name leaves the name empty, and the
                // DimensionElement constructor then throws.
                element = new DimensionElement(id, uncategorizedElementName, uncategorizedElementShortName, uncategorizedDisplayElementName, parentCode, parentType, true);
                if(hasUncategorizedAsDefault)
                {
                    ((DimensionElement)element).IsDefault = true;
                }

                if (reuseElements)
                {
                    this.uncategorizedElementLookup.Add(id, element);
                }
            }

            DimensionProvider.AppendChild(parentNode, element);
        }

        /// <summary>
        /// A null or empty name is returned unchanged. The root uses the "uncategorized and blanks"
        /// format, every other level the plain uncategorized one.
        /// </summary>
        private static string GetUncategorizedName(string name, bool isRoot)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            return string.Format(
                CultureInfo.InvariantCulture,
                isRoot ? Strings.UncategorizedAndBlanksElementNameFormat : Strings.UncategorizedElementNameFormat,
                name);
        }
    }
}
