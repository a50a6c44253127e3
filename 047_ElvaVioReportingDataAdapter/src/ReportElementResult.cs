using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents results obtained with a report element provider.
    /// </summary>
    public sealed class ReportElementResult
    {
        private readonly List<ReportElement> defaults = new List<ReportElement>();
        private readonly List<ReportElementNode> elementTrees = new List<ReportElementNode>();

        // ReportElementIdentity requires deep null checking and is immutable.
        // Since we o perform lookups based on identities within nodes and elements,
        // it is more efficient to build dedicated lookup dictionaries that can
        // bypass that deep analysis.
        private readonly Dictionary<EntityIdentity, ReportElementNode> elementLookup = new Dictionary<EntityIdentity, ReportElementNode>();
        /// <summary>
        /// Keyed both by type group id and by the type id of type elements; a duplicate key makes
        /// Add throw, so each type may have only one type node.
        /// </summary>
        private readonly Dictionary<EntityIdentity, ReportElementNode> elementTypeNodeLookup = new Dictionary<EntityIdentity, ReportElementNode>();
        private readonly Dictionary<EntityIdentity, ReportElementType> elementTypeLookup = new Dictionary<EntityIdentity, ReportElementType>();
        private readonly HashSet<EntityIdentity> filterOnlyTypes = new HashSet<EntityIdentity>();

        private readonly Dictionary<Guid, RequiredElementTypeSet> requiredElementTypeSets = new Dictionary<Guid, RequiredElementTypeSet>();
        private readonly HashSet<ReportElementType> elementsRequiredToExplore = new HashSet<ReportElementType>();
        private readonly HashSet<ReportElementType> setValuesRestrictMultipleTypes = new HashSet<ReportElementType>();
        private readonly Dictionary<ReportElementType, List<ReportElement>> restrictedElements = new Dictionary<ReportElementType, List<ReportElement>>();
        /// <summary>
        /// Built on first use from restrictedRootElements; roots added by a later AddElementTree
        /// call after the first read are not reflected.
        /// </summary>
        private readonly Lazy<ILookup<ReportElementType, ReportElement>> restrictedRootElementsByType;
        private readonly List<ReportElement> restrictedRootElements = new List<ReportElement>();
        private readonly List<ReportElementNode> calendarGroupNodes = new List<ReportElementNode>();

        // Names always have to lowercase, because currently core server is sending types
        // with lowercase names, while schema uses proper capitalization.
        private HashSet<string> typeNames = new HashSet<string>();

        /// <summary>
        /// Gets element type tress.
        /// </summary>
        public IEnumerable<ReportElementNode> ElementTrees
        {
            get
            {
                return this.elementTrees.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the default elements.
        /// </summary>
        /// <remarks>
        /// Non-type defaults are only added as default if the element type is not restricted.
        /// For restricted elements, type restricted defaults are returned by
        /// <see cref="GetRestrictedElements(ReportElementType)"/> and will no be in this collection.
        /// </remarks>
        public IEnumerable<ReportElement> Defaults
        {
            get
            {
                return this.defaults.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the restricted root elements. These are element types
        /// that are immediately and exclusively available as filters for elements they restrict.
        /// </summary>
        public IEnumerable<ReportElement> RestrictedRootElements
        {
            get
            {
                return this.restrictedRootElements.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IHierarchyResult"/> which repesenting
        /// the <see cref="ReportElementType"/>s percent of top down or bottom up level higherarchies based on the <see cref="HierarchyRequestType"/>
        /// </summary>
        public IHierarchyResult HierarchyResult { get; set; }

        /// <summary>
        /// Gets the required element type sets.
        /// </summary>
        public IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets
        {
            get { return this.requiredElementTypeSets.Values; }
        }

        /// <summary>
        /// Gets the element types which are required to explore.
        /// </summary>
        public IEnumerable<ReportElementType> ElementsRequiredToExplore
        {
            get
            {
                return this.elementsRequiredToExplore;
            }
        }

        /// <summary>
        /// Gets types that must have no more thack one instance when setting values
        /// even if it's not a coordinate constraint.
        /// </summary>
        public IEnumerable<ReportElementType> SetValuesRestrictMultipleTypes
        {
            get
            {
                return this.setValuesRestrictMultipleTypes;
            }
        }

        /// <summary>
        /// Gets types that can be restricted by this provider's results.
        /// </summary>
        public IEnumerable<ReportElementType> RestrictedTypes
        {
            get
            {
                return this.restrictedElements.Keys;
            }
        }

        /// <summary>
        /// Gets the objects defining the current identity, version, and timestamp of the cube's elements, such as dimension identity/version or time horizon.
        /// Can be null to indicate provider cannot determine these.
        /// </summary>
        public Identity ElementsVersion { get; internal set; }

        /// <summary>
        /// Gets the calendar group nodes. May be empty.
        /// </summary>
        /// <value>The calendar group nodes.</value>
        internal IEnumerable<ReportElementNode> CalendarGroupNodes
        {
            get
            {
                return this.calendarGroupNodes;
            }
        }

        /// <summary>
        /// Gets messages with information about problems preventing normal operation. These are meant to be displayed
        /// to the user as localized text indicating possible solutions.
        /// </summary>
        public IEnumerable<ResultMessage> Messages { get; internal set; } = Array.Empty<ResultMessage>();

        /// <summary>
        /// Results are built only inside this assembly through AddElementTree and closed by
        /// SetComplete.
        /// </summary>
        internal ReportElementResult()
        {
            // Deferred so the lookup is built once, after every tree has been added.
            this.restrictedRootElementsByType = new Lazy<ILookup<ReportElementType, ReportElement>>(() => {
                return this.restrictedRootElements.ToLookup(e => e.Id.ElementType);
            });
        }

        internal void AddElementTree(ReportElementNode elementTree)
        {
            // Creates the per-type list on first use, so a restricted default can be stored even
            // before its type is recorded as restricted.
            void AddRestrictedElement(ReportElementType elementType, ReportElement element)
            {
                List<ReportElement> restrictedDefaults;

                if (!this.restrictedElements.TryGetValue(elementType, out restrictedDefaults))
                {
                    restrictedDefaults = new List<ReportElement>();
                    this.restrictedElements.Add(elementType, restrictedDefaults);
                }

                restrictedDefaults.Add(element);
            }

            if (elementTree == null)
            {
                throw new ArgumentNullException("elementTree");
            }

            this.elementTrees.Add(elementTree);

            // The counter restarts for each tree, so SortOrder values are unique within a tree but
            // repeat across trees.
            int sortOrderCounter = 0;

            // Index element nodes for quick lookup and
            // Compile restricted defaults for restricted elements and
            // Compile all non-restricted defaults.
            foreach (ReportElementNode node in elementTree)
            {
                // SortOrder follows the tree's enumeration order.
                node.SortOrder = sortOrderCounter++;

                // elementLookup is used by Calendar Grouping editor.
                // For fiscal calendar views different instances of the same year node can appear
                // for each fiscal start period - first of all years view. To reduce memory footprint
                // we don't store all these duplicate nodes when processing a Calendar Grouping request.
                if (!((node.Value as ReportCalendarElement)?.TimeHierarchyIdentity?.IsDefault == false && this.elementLookup.ContainsKey(node.Value.Id)))
                {
                    // Later nodes overwrite earlier ones with the same identity, except the
                    // skipped calendar duplicates, so the last node visited wins.
                    this.elementLookup[node.Value.Id] = node;
                }

                if (node.Value is ReportElementTypeGroup typeGroup)
                {
                    this.elementTypeNodeLookup.Add(typeGroup.Id, node);

                    if (typeGroup.FilterOnly)
                    {
                        this.filterOnlyTypes.Add(typeGroup.Id);
                    }
                }
                else
                {
                    if (node.Value is ReportElement typeElement && typeElement.IsType)
                    {
                        this.elementTypeNodeLookup.Add(typeElement.Id.ElementType.Id, node);
                    }
                }

                var elementIdentity = node.Value.Id as ReportElementIdentity;

                if (elementIdentity == null)
                {
                    // Calendar group nodes carry no element identity, so they are collected here
                    // and get no type bookkeeping.
                    if (node.Value is ReportElementCalendarGroup)
                    {
                        this.calendarGroupNodes.Add(node);
                    }

                    continue;
                }

                // Element types are the same for all nodes

                ReportElementType type = elementIdentity.ElementType;

                // Only add a new type group if this type has not encountered yet. Otherwise the existing entry will be returned
                // with would have a null node.
                if (this.elementTypeLookup.TryAdd(type.Id, type))
                {
                    var currentElementTypeName = type.Name;

                    // Two type ids with the same name throw; this check relies on typeNames still
                    // existing, so calling AddElementTree after SetComplete fails here.
                    if (typeNames.Contains(currentElementTypeName))
                    {
                        throw new ElementTypeException(string.Format(
                            CultureInfo.InvariantCulture,
                            Strings.DuplicateTypeName,
                            currentElementTypeName));
                    }
                    else
                    {
                        typeNames.Add(currentElementTypeName);
                    }

                    if (type.RequiredTypeSetInfo != null)
                    {
                        // Types sharing a required set key are gathered into one set; the first
                        // type's info creates it.
                        if (!this.requiredElementTypeSets.TryGetValue(type.RequiredTypeSetInfo.Key, out RequiredElementTypeSet typeSet))
                        {
                            typeSet = new RequiredElementTypeSet(type.RequiredTypeSetInfo);
                            this.requiredElementTypeSets.Add(type.RequiredTypeSetInfo.Key, typeSet);
                        }

                        typeSet.AddType(type);
                    }

                    if (type.IsRequiredToExplore)
                    {
                        this.elementsRequiredToExplore.Add(type);
                    }

                    if (type.RestrictMultipleOnSetValues)
                    {
                        this.setValuesRestrictMultipleTypes.Add(type);
                    }

                    if (type.IsRestricted)
                    {
                        // Registers the type as restricted even when it has no defaults, so
                        // IsTypeRestricted and RestrictedTypes still include it.
                        this.restrictedElements.Add(type, new List<ReportElement>());
                    }
                }

                if (!(node.Value is ReportElement)) continue;

                ReportElement element = (ReportElement)node.Value;

                // A default of a restricted type goes only to its restricted list and never into
                // Defaults.
                if (element.IsDefault)
                {
                    if (type.IsRestricted)
                    {
                        AddRestrictedElement(type, element);
                    }
                    else
                    {
                        this.defaults.Add(element);
                    }
                }

                if (type.IsRestricted && element.IsType)
                {
                    this.restrictedRootElements.Add(element);
                }
            }
        }

        /// <summary>
        /// Adds any non-null messages from <paramref name="messages"/> to the current result.
        /// </summary>
        /// <param name="messages">The possibly-null collection of messages to add.</param>
        public void AddMessages(IEnumerable<ResultMessage> messages)
        {
            // Both null and empty input leave Messages untouched.
            if (messages?.Any() != true)
            {
                return;
            }

            // Concat is deferred and holds the caller's sequence, so later changes to that
            // sequence show up in Messages.
            this.Messages = this.Messages.Concat(messages);
        }

        /// <summary>
        /// Gets restricted defaults applicable to the <paramref name="elementType"/>.
        /// </summary>
        /// <param name="elementType">The element type to retrieve the data for.</param>
        /// <returns>The restricted elements.</returns>
        public IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType)
        {
            // Returns null, not an empty sequence, for a type that is not restricted.
            this.restrictedElements.TryGetValue(elementType, out List<ReportElement> defaults);

            return defaults;
        }

        /// <summary>
        /// Gets root restricted elements of the given element type.
        /// </summary>
        /// <param name="elementType">The element type to retrieve the data for.</param>
        /// <returns>The root restricted elements of the given element type.</returns>
        public IEnumerable<ReportElement> GetRootRestrictedElements(ReportElementType elementType)
        {
            // The lookup indexer returns an empty sequence for an unknown type, so this never
            // returns null.
            return this.restrictedRootElementsByType.Value[elementType];
        }

        /// <summary>
        /// Returns a value indicating if the given type is restricted,
        /// i.e. its elements can only be used as filters for other elements.
        /// </summary>
        /// <param name="elementType">The element type.</param>
        /// <returns><see langword="true"/> if the given type is restricted,
        /// <see langword="false"/> otherwise.</returns>
        public bool IsTypeRestricted(ReportElementType elementType)
        {
            return this.restrictedElements.ContainsKey(elementType);
        }

        /// <summary>
        /// Tries to retrieve a node representing the element with the given identity.
        /// </summary>
        /// <param name="id">Element identity.</param>
        /// <param name="elementNode">When the method returns, contains
        /// the node representing the element with the given identity, if it exists; otherwise <see langword="null"/>.
        /// </param>
        /// <returns><see langword="true"/> if the node was found, <see langword="false"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        public bool TryGetElementNode(EntityIdentity id, out ReportElementNode elementNode)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return this.elementLookup.TryGetValue(id, out elementNode);
        }

        /// <summary>
        /// Retrieves a node representing the element with the given identity.
        /// </summary>
        /// <param name="id">Element identity.</param>
        /// <returns>The node representing the element with the given identity if it is found,
        /// <see langword="null"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        public ReportElementNode GetElementNode(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            ReportElementNode elementNode;
            this.elementLookup.TryGetValue(id, out elementNode);

            return elementNode;
        }

        /// <summary>
        /// Retrieves a node representing the element type with the given identity.
        /// </summary>
        /// <param name="id">Element type identity.</param>
        /// <returns>The node representing the element type with the given identity if it is found,
        /// <see langword="null"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        public ReportElementNode GetElementTypeNode(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            ReportElementNode elementTypeNode;
            this.elementTypeNodeLookup.TryGetValue(id, out elementTypeNode);

            return elementTypeNode;
        }

        /// <summary>
        /// Retrieves an instance of element type with the given identity.
        /// </summary>
        /// <param name="id">Element type identity.</param>
        /// <returns>Element type instance and <see langword="null"/> if there is no element type with the given identity.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="id"/> is a null reference.</exception>
        public ReportElementType GetElementType(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            ReportElementType systemFilterType;
            this.elementTypeLookup.TryGetValue(id, out systemFilterType);

            return systemFilterType;
        }

        /// <summary>
        /// Gives the registered type for the same id first; otherwise resolves a wrapped type
        /// through its WrappedTypeId, mutating that wrapper in place.
        /// </summary>
        public ReportElementType GetResolvedElementType(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (this.elementTypeLookup.TryGetValue(type.Id, out var resolvedType))
            {
                return resolvedType;
            }
            // A type that is neither registered nor wrapped comes back unchanged.
            if (!(type is WrappedReportElementType wrappedType))
            {
                return type;
            }
            if (wrappedType.IsResolved)
            {
                return wrappedType;
            }
            if (this.elementTypeLookup.TryGetValue(wrappedType.WrappedTypeId, out var wrappedElementType))
            {
                wrappedType.Resolve(wrappedElementType);
            }
            // A wrapper whose target type is not in this result gives null and stays unresolved.
            if (wrappedElementType == null)
            {
                return null;
            }
            return wrappedType;
        }

        /// <summary>
        /// Returns a value indicating if the given element is an element of a filter only type.
        /// </summary>
        /// <param name="element">Element identity.</param>
        /// <returns><see langword="true"/> if the element is an element of a filter only type, <see langword="false"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        public bool IsFilterOnlyElement(ReportElementIdentity element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Looks up by type id, so it reports true only for types whose type group node was
            // flagged FilterOnly.
            return this.IsFilterOnlyType(element.ElementType.Id);
        }

        /// <summary>
        /// Returns a value indicating if the given type is a filter only type.
        /// </summary>
        /// <param name="type">Element type identity.</param>
        /// <returns><see langword="true"/> if the given type is filter only, <see langword="false"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">If the given paramneter is a null reference.</exception>
        public bool IsFilterOnlyType(EntityIdentity type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return this.filterOnlyTypes.Contains(type);
        }

        internal void SetComplete()
        {
            // Frees the name set after building; duplicate name checks are only possible before
            // this call.
            this.typeNames = null;
        }
    }
}
