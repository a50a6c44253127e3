/*
 * Builds the attribute report element tree. The root holds fixed Account and Level groups, plus
 * one group per dimension, created the first time one of its attributes appears. Each attribute
 * becomes a type element, with its values nested below it recursively. The dimension list is
 * fetched lazily, only when the first dimension attribute needs a group. Secured dimension ids
 * mark which attribute types are secured.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.DataAccess;
    using Attribute = ElvaVio.Planning.Client.Attribute;
    using Client = ElvaVio.Planning.Client;

    /// <summary>
    /// Provider that retrieves and represents a report element tree for the Attribute element type.
    /// </summary>
    public class AttributeProvider : PlanningElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeProvider"/> class.
        /// </summary>
        /// <param name="provider">Internal data source for retrieving data</param>
        /// <param name="elementFactory">Internal factory to create report element objects</param>
        /// <param name="sortOrder">Sort order</param>
        public AttributeProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder)
            : base(provider, elementFactory, Strings.AttributesGroupName, sortOrder)
        {
        }

        /// <inheritdoc/>
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            // The data instance is required because it is used to look up the secured dimensions.
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            AttributeRequest apiRequest = new AttributeRequest
            {
                Uncategorized = true,
                IsInternalCallForDisplayName = true,
            };
            var apiResponse = await this.PlanningDataProvider.SubmitAsync(apiRequest, cancellationToken).ConfigureAwait(false);
            // A null response yields no tree, and at that point the lazy dimension request has not
            // been created or started.
            if (apiResponse == null)
            {
                return null;
            }

            var groupElement = new ReportElementGroup(new StringEntityIdentity("Attributes_GroupId"), this.RootElementName);
            var rootNode = new ReportElementNode(groupElement);
            // These two groups are appended first, so they come before every dimension group in
            // the tree.
            var accountGroup = AppendChild(rootNode, new ReportElementGroup(new StringEntityIdentity("AttributeAccount.GroupId"), Strings.AccountAttributeGroupName));
            var levelGroup = AppendChild(rootNode, new ReportElementGroup(new StringEntityIdentity("AttributeLevel.GroupId"), Strings.LevelAttributeGroupName));
            var dimensionGroups = new Dictionary<string, ReportElementNode>();

            var dimensions = this.GetDimensions(cancellationToken);
            var securedDimensions = await this.GetSecuredDimensionsAsync(dataInstance, cancellationToken).ConfigureAwait(false);
            // Only secured entries of the Attributes type count; an attribute is secured when its
            // id appears in this set.
            var securedAttributesIds = new HashSet<string>(securedDimensions.Where(d => d.DimensionType == SecuredDimensionType.Attributes).Select(d => d.Id));

            foreach (var apiAttribute in apiResponse.Output.Attributes)
            {
                ReportElementNode assignedGroup;
                EntityType entityType;

                switch (apiAttribute.AttributeType)
                {
                    case AttributeType.Account:
                        assignedGroup = accountGroup;
                        entityType = EntityType.AccountAttribute;
                        break;
                    case AttributeType.Level:
                        assignedGroup = levelGroup;
                        entityType = EntityType.LevelAttribute;
                        break;
                    case AttributeType.Dimension:
                        if (!dimensionGroups.TryGetValue(apiAttribute.DimensionId, out assignedGroup))
                        {
                            // The first await starts the dimension request, and later awaits reuse
                            // the same task, so the request runs at most once per call.
                            var lookup = await dimensions.Value.ConfigureAwait(false);
                            if (!lookup.TryGetValue(apiAttribute.DimensionId, out var dimension))
                            {
                                // A dimension attribute whose dimension id is not in the lookup is
                                // dropped, together with all of its values.
                                continue;
                            }

                            // The group id is built with the invariant culture from the dimension
                            // name, while the display label uses the current culture format.
                            assignedGroup = new ReportElementNode(new ReportElementGroup(new StringEntityIdentity(string.Format(CultureInfo.InvariantCulture, "AttributeDimension{0}.GroupId", dimension.Name)), string.Format(CultureInfo.CurrentCulture, Strings.DimensionAttributeGroupName, dimension.Name)));
                            dimensionGroups.Add(apiAttribute.DimensionId, assignedGroup);
                        }

                        entityType = EntityType.DimensionAttribute;
                        break;
                    default:
                        // Attribute types other than Account, Level and Dimension are left out of
                        // the tree.
                        continue;
                }

                if (assignedGroup != null)
                {
                    this.AddAttributeNodes(entityType, apiAttribute, assignedGroup, securedAttributesIds.Contains(apiAttribute.Id));
                }
            }

            // Dimension groups are kept apart during the loop and appended here, sorted by group
            // name.
            foreach (var dimensionGroup in dimensionGroups.Values.OrderBy(g => g.Value.Name))
            {
                AppendChild(rootNode, dimensionGroup);
            }

            return rootNode;
        }

        private void AddAttributeNodes(EntityType entityType, Attribute apiAttribute, ReportElementNode assignedGroup, bool isSecured)
        {
            // The type is created with a name that GetUniqueTypeName derives from the attribute
            // name and entity type, and it carries the secured flag.
            var elementType = this.ElementFactory.TypeFactory.Create(
                entityType,
                apiAttribute.Id,
                this.GetUniqueTypeName(apiAttribute.Name, entityType),
                isSecured);
            var attributeElement = new AttributeElement(apiAttribute, elementType);
            var attributeNode = AppendChild(assignedGroup, attributeElement);

            foreach (var apiAttributeValue in apiAttribute.AttributeValues)
            {
                // The secured flag is passed as isDefault for first-level values; the recursive
                // call for nested values leaves isDefault at its false default.
                AddChildren(entityType, elementType, attributeNode, apiAttributeValue, apiAttribute.Id, isSecured);
            }
        }

        private Lazy<Task<Dictionary<string, Client.Dimension>>> GetDimensions(CancellationToken cancellationToken)
        {
            var request = new DimensionRequest
            {
                Uncategorized = true,
                IncludeAttributes = false,
                IsInternalCallForDisplayName = true
            };

            return new Lazy<Task<Dictionary<string, Client.Dimension>>>(async () =>
            {
                // The response is submitted with caching turned on.
                var response = await this.PlanningDataProvider.SubmitAsync(request, cancellationToken, cacheResponse: true).ConfigureAwait(false);
                if (response == null)
                {
                    // A null response gives an empty lookup, so every dimension attribute is then
                    // skipped.
                    return new Dictionary<string, Client.Dimension>();
                }

                return response.Output.Dimensions.ToDictionary(d => d.Id);
            });
        }

        private static void AddChildren(EntityType entityType, PlanningElementType elementType, ReportElementNode parentNode, AttributeValue responseAttributeValue, string attributeId, bool isDefault = false)
        {
            AttributeElement valueElement = null;

            if (responseAttributeValue.IsUncategorized)
            {
                // An uncategorized value uses the id-taking constructor with an id built from both
                // the attribute id and the value id, and it keeps the uncategorized flag.
                var uncategorizedId = GetUncategorizedElementId(attributeId, responseAttributeValue.Id);
                valueElement = new AttributeElement(uncategorizedId, responseAttributeValue.Name, responseAttributeValue.Code, responseAttributeValue.DisplayName, elementType, responseAttributeValue.IsUncategorized);
            }
            else
            {
                valueElement = new AttributeElement(responseAttributeValue, elementType);
            }

            valueElement.IsDefault = isDefault;
            var node = AppendChild(parentNode, valueElement);
            foreach (var responseAttributeValueChild in responseAttributeValue.AttributeValues)
            {
                // Children share the parent's element type and attribute id, and each child is
                // appended under the node just created for its parent.
                AddChildren(entityType, elementType, node, responseAttributeValueChild, attributeId);
            }
        }
    }
}
