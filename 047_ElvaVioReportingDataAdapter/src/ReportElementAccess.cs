/*
 * Answers lookup, navigation, type and search queries over one ReportElementResult model, and
 * wraps each answer in an already completed Task. Incoming identities are filtered by type,
 * resolved to tree nodes through the model, and then rebuilt as ElementNode views. Each view holds
 * only the parent or children links a given query needs. Navigation can walk down or up the tree,
 * page through direct children, or open a path from a start element to a target one batch of
 * siblings at a time. Search checks node names and descriptions, and keeps each query's total
 * match count in a small cache so later pages of the same query can stop enumerating early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ReportElementAccess : IReportElementAccess, IReportElementNavigation, IReportElementTypeAccess, IReportElementSearch
    {
        /// <summary>
        /// Holds the total match count of earlier searches, keyed by the search options plus the
        /// scope identity (null for whole-model searches); it is built with a capacity of five and
        /// is the only mutable state in the class.
        /// </summary>
        private readonly LimitedCapacityDictionary<(ElementSearchOptions searchOptions, Identity searchTarget), int> searchTotalCounts =
            new LimitedCapacityDictionary<(ElementSearchOptions searchOptions, Identity searchTarget), int>(5);

        /// <summary>
        /// The loaded model every query reads from; it is assigned once in the constructor.
        /// </summary>
        public ReportElementResult ReportElementResult { get; }

        public ReportElementAccess(ReportElementResult result)
        {
            this.ReportElementResult = Throw.IfNull(result, nameof(result));
        }

        public Task<IReportElement<ReportElementIdentity>> GetElementAsync(Identity id)
        {
            // Any identity that is not a ReportElementIdentity throws here; an id with no node, or
            // a node whose value is not an IReportElement of ReportElementIdentity, gives a null
            // element rather than an error.
            ReportElementIdentity reportElementId = Throw.IfNotOfType<ReportElementIdentity>(id, nameof(id));

            ReportElementNode node = GetElementNode(reportElementId);

            IReportElement<ReportElementIdentity> element = node?.Value as IReportElement<ReportElementIdentity>;
            return Task.FromResult(element);
        }

        public Task<IEnumerable<IReportElement<ReportElementIdentity>>> GetElementsAsync(IEnumerable<Identity> ids)
        {
            Throw.IfNullOrEmpty(ids, nameof(ids));

            // The result is lazy because GetElementNodes is an iterator, so node lookups and the
            // Cast run only when the caller enumerates, and run again on each enumeration. Ids of
            // other identity types and ids with no node are dropped silently, and a node value of
            // the wrong type throws InvalidCastException during enumeration.
            var nodes = GetElementNodes(ids.OfType<ReportElementIdentity>());
            var elements = nodes
                .Select(n => n.Value)
                .Cast<IReportElement<ReportElementIdentity>>();

            return Task.FromResult(elements);
        }

        public Task<IEnumerable<IReportElement<ReportElementIdentity>>> GetElementsAsync(params Identity[] ids)
        {
            // The explicit cast sends the call to the IEnumerable overload instead of back into
            // this params overload.
            return GetElementsAsync((IEnumerable<Identity>)ids);
        }

        public Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, params Identity[] ids)
        {
            return GetElementsAsync(navigationOptions, (IEnumerable<Identity>)ids);
        }

        public Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, IEnumerable<Identity> ids)
        {
            Throw.IfNull(navigationOptions, nameof(navigationOptions));
            Throw.IfNullOrEmpty(ids, nameof(ids));

            // Unlike the lazy overload above, this one builds its list eagerly, so all traversal
            // happens before the task is returned.
            IEnumerable<ReportElementNode> nodes = GetElementNodes(ids.OfType<EntityIdentity>());
            List<ElementAccessResult> navigationResults = new List<ElementAccessResult>();
          
            foreach (var node in nodes)
            {
                // Each resolved node is traversed on its own, and TraverseTree throws
                // NotSupportedException for any direction other than toward descendants or toward
                // ancestors.
                var result = TraverseTree(node, navigationOptions);
                if (result != null)
                {
                    // The second value is the start node's direct child count, whatever the
                    // navigation direction.
                    navigationResults.Add(new ElementAccessResult(result, node.ChildrenCount));
                }
            }
            return Task.FromResult<IEnumerable<ElementAccessResult>>(navigationResults);
        }

        public Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, int offset, int limit, params Identity[] ids)
        {
            return GetElementsAsync(navigationOptions, offset, limit, (IEnumerable<Identity>)ids);
        }

        public Task<IEnumerable<ElementAccessResult>> GetElementsAsync(ElementNavigationOptions navigationOptions, int offset, int limit, IEnumerable<Identity> ids)
        {
            Throw.IfNull(navigationOptions, nameof(navigationOptions));
            Throw.IfNullOrEmpty(ids, nameof(ids));

            // Paging applies to the direct children of each start node, so only a single downward
            // level can be sliced consistently.
            if (navigationOptions.Direction == NavigationDirection.TowardDescendant && navigationOptions.NavigationLevel > 1)
            {
                throw new NotSupportedException("Pagination is only supported for 1 level in downward navigation.");
            }

            if (navigationOptions.Direction == NavigationDirection.TowardAncestor)
            {
                throw new NotSupportedException("Pagination is not supported for upward navigation.");
            }

            IEnumerable<ReportElementNode> nodes = GetElementNodes(ids.OfType<EntityIdentity>());
            List<ElementAccessResult> navigationResults = new List<ElementAccessResult>();

            foreach (var node in nodes)
            {
                // Any direction that passed the checks above is treated as downward, since
                // TraverseDescendants is called directly here.
                var result = TraverseDescendants(node, navigationOptions);
                if (result != null)
                {
                    // Children are null when NavigationLevel is 0, so an empty sequence stands in
                    // for them before slicing.
                    IEnumerable<ElementNode> children = result.Children ?? Enumerable.Empty<ElementNode>();
                    // Example: with offset 10 and limit 5, children at zero-based positions 10 to
                    // 14 are kept; an offset past the end yields an empty page.
                    IEnumerable<ElementNode> paginatedChildren = children.Skip(offset).Take(limit);
                    var paginatedResults = new ElementNode(result.Value, null, paginatedChildren, result.HasChildren);
                    // The rebuilt node keeps HasChildren and pairs the page with the full
                    // ChildrenCount, so callers can work out how many pages exist.
                    navigationResults.Add(new ElementAccessResult(paginatedResults, node.ChildrenCount));
                }
            }

            return Task.FromResult<IEnumerable<ElementAccessResult>>(navigationResults);
        }

        public Task<IEnumerable<ReportElementIdentity>> OrderElementIdentities(IEnumerable<ReportElementIdentity> ids)
        {
            // Ordering is deferred: the comparer runs, and queries the model for every comparison,
            // only when the returned sequence is enumerated. Because OrderBy is stable, ids that
            // tie on both keys keep their input order.
            Throw.IfNull(ids, nameof(ids));

            static int GetTypeSortOrder(ReportElementResult result, ReportElementType typeId)
            {
                // A type the model cannot find sorts after every known type.
                return result.GetElementType(typeId.Id)?.SortOrder ?? int.MaxValue;
            }

            static int GetElementNodeOrder(ReportElementResult result, ReportElementIdentity id)
            {
                // Use Int32.MaxValue when no SortOrder can be determined. This pushes the element IDs with
                // no identifiable parent to the end of the order.
                return result.GetElementNode(id)?.SortOrder ?? int.MaxValue;
            }

            // Sort by the element type's sort order first, then by the element node's sort order.
            var comparer = Comparer<ReportElementIdentity>.Create((x, y) =>
            {                
                // Example: an id whose type has SortOrder 1 comes before one whose type has
                // SortOrder 3, whatever their node orders; node order decides only between ids of
                // equally ordered types.
                int sort = GetTypeSortOrder(ReportElementResult, x.ElementType).CompareTo(GetTypeSortOrder(ReportElementResult, y.ElementType));
                if (sort != 0)
                {
                    return sort;
                }

                return GetElementNodeOrder(ReportElementResult, x).CompareTo(GetElementNodeOrder(ReportElementResult, y));
            });

            // OrderBy returns an IOrderedEnumerable, which is itself IEnumerable, so we can safely return
            // the results of this as an IEnumerable.
            return Task.FromResult<IEnumerable<ReportElementIdentity>>(ids.OrderBy(e => e, comparer));
        }

        public Task<IEnumerable<IReportElementNode>> GetRootNodesAsync()
        {
            // Roots are returned without parent or children but keep HasChildren, so callers can
            // tell which roots can be expanded and load their children separately.
            var tops = ReportElementResult.ElementTrees.Select(n => new ElementNode(n.Value, null, null, n.HasChildren));
            return Task.FromResult<IEnumerable<IReportElementNode>>(tops);
        }

        public Task<IKeyedResult<Identity, IReportElementNode>> GetNodesAsync(IEnumerable<Identity> ids)
        {
            Throw.IfNull(ids, nameof(ids));

            // Distinct stops a repeated id from producing two entries for the same key; ids of
            // other identity types and ids with no node are left out.
            var nodes = GetElementNodes(ids.OfType<EntityIdentity>().Distinct()).Cast<IReportElementNode>();

            // Entries are keyed by the id held in each node's value, not by the identity object
            // the caller passed in.
            var keyedReportElementNodes = new KeyedResult<Identity, IReportElementNode>(nodes, n => n.Value.Id);
            return Task.FromResult<IKeyedResult<Identity, IReportElementNode>>(keyedReportElementNodes);
        }

        public Task<IKeyedResult<Identity, ReportElementType>> GetElementTypesAsync(IEnumerable<Identity> elementTypeIds)
        {
            Throw.IfNull(elementTypeIds, nameof(elementTypeIds));

            var keyedReportElementTypes = new KeyedResult<Identity, ReportElementType>();

            // Ids with no matching type are left out rather than mapped to null, so callers must
            // allow for absent keys.
            foreach (var id in elementTypeIds.OfType<EntityIdentity>().Distinct())
            {
                var res = this.ReportElementResult.GetElementType(id);

                if (res != null)
                {
                    keyedReportElementTypes.AddItem(id, res);
                }
            }

            return Task.FromResult<IKeyedResult<Identity, ReportElementType>>(keyedReportElementTypes);
        }

        public Task<IKeyedResult<ReportElementType, ReportElementType>> GetResolvedElementTypesAsync(IEnumerable<ReportElementType> types)
        {
            Throw.IfNull(types, nameof(types));

            var keyedReportElementTypes = new KeyedResult<ReportElementType, ReportElementType>();

            foreach (var type in types.Distinct())
            {
                // No null check is made here, so whatever GetResolvedElementType returns for a
                // type is stored against it.
                keyedReportElementTypes.AddItem(type, ReportElementResult.GetResolvedElementType(type));
            }

            return Task.FromResult<IKeyedResult<ReportElementType, ReportElementType>>(keyedReportElementTypes);
        }

        public Task<int> GetNodeDepthAsync(Identity id)
        {
            var entityId = Throw.IfNotOfType<EntityIdentity>(id, nameof(id));
            
            // An id with no node passes null to GetDepthInternal, which gives a depth of 0.
            var depth = GetDepthInternal<IReportElement<EntityIdentity>>(GetElementNode(entityId));

            return Task.FromResult(depth);
        }

        public Task<IEnumerable<ReportElement>> GetDefaultsAsync()
        {
            // The model's collection is handed back as it is, with no copy made here.
            return Task.FromResult(ReportElementResult.Defaults);
        }

        public Task<IEnumerable<ReportElement>> GetRestrictedRootElementsAsync()
        {
            return Task.FromResult(ReportElementResult.RestrictedRootElements);
        }

        public Task<IEnumerable<ReportElementType>> GetRestrictedTypesAsync()
        {
            return Task.FromResult(ReportElementResult.RestrictedTypes);
        }

        public Task<IHierarchyResult> GetHierarchyResultAsync()
        {
            return Task.FromResult<IHierarchyResult>(ReportElementResult.HierarchyResult);
        }

        public Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions)
        {
            // Offset 0 with limit int.MaxValue returns every match over the whole model.
            return SearchElementsAsync(searchOptions, 0, int.MaxValue);
        }

        public Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, Identity searchScopeId)
        {
            return SearchElementsAsync(searchOptions, 0, int.MaxValue, searchScopeId);
        }

        public Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, int offset, int limit)
        {
            // Each element tree is enumerated as a sequence of nodes and the sequences are joined.
            // The null scope keeps the cached count for this search separate from scoped searches
            // that use the same options.
            return SearchElementsAsyncCore(ReportElementResult.ElementTrees.SelectMany(n => n), 
                searchOptions, null, offset, limit);
        }

        public Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, int offset, int limit, Identity searchScopeId)
        {
            var id = Throw.IfNotOfType<EntityIdentity>(searchScopeId, nameof(searchScopeId));

            // Unlike element lookups, an unknown scope throws instead of returning an empty
            // result, because the scope node is the sequence being searched.
            var node = ReportElementResult.GetElementNode(id)
                ?? throw new InvalidOperationException("The specified search scope ID does not exist in the model.");

            return SearchElementsAsyncCore(node, searchOptions, searchScopeId, offset, limit);
        }

        public Task<ElementNavigationResult> NavigateToElement(Identity startElement, Identity targetElement, int limit)
        {
            var start = Throw.IfNotOfType<EntityIdentity>(startElement, nameof(startElement));
            var target = Throw.IfNotOfType<EntityIdentity>(targetElement, nameof(targetElement));

            // This check runs before any node lookup, so identical ids are rejected even when they
            // are not in the model.
            if (startElement == targetElement)
            {
                throw new InvalidOperationException("The start and target elements are the same.");
            }
            var targetNode = GetElementNode(target) 
                ?? throw new InvalidOperationException("The specified target element does not exist in the model.");
            var startNode = GetElementNode(start) 
                ?? throw new InvalidOperationException("The specified start element does not exist in the model.");

            // On success, the path stack holds the start node on top and the target at the bottom,
            // with each intermediate ancestor in between in top-down order.
            if (!IsDescendant(startNode, targetNode, out var path))
            {
                throw new InvalidOperationException("The target element is not a descendant of the start element.");
            }

            var navigationInfo = new List<ElementNavigationInfo>();
            // Limit is the batch size used at every level. The navigationInfo list is filled
            // during the walk with one entry per parent along the path, starting at the start
            // node.
            var root = CreateNavigationNode(path, navigationInfo, limit);

            return Task.FromResult(new ElementNavigationResult(root, navigationInfo));
        }

        public Task<IEnumerable<RequiredElementTypeSet>> GetRequiredElementTypeSetsAsync()
        {
            return Task.FromResult(ReportElementResult.RequiredElementTypeSets);
        }

        public Task<bool> IsFilterOnlyAsync(ReportElementType elementType)
        {
            Throw.IfNull(elementType, nameof(elementType));

            return Task.FromResult(ReportElementResult.IsFilterOnlyType(elementType.Id));
        }

        public Task<IEnumerable<ReportElement>> GetRestrictedElementsAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, nameof(elementTypes));

            return Task.FromResult(elementTypes.SelectMany(t => ReportElementResult.GetRestrictedElements(t) ?? Array.Empty<ReportElement>()));
        }

        public Task<IEnumerable<ReportElement>> GetRootRestrictedElementsAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, nameof(elementTypes));

            return Task.FromResult(elementTypes.SelectMany(t => ReportElementResult.GetRootRestrictedElements(t) ?? Array.Empty<ReportElement>()));
        }

        public Task<IEnumerable<ReportElementType>> GetFilterOnlyTypesAsync(IEnumerable<ReportElementType> elementTypes)
        {
            Throw.IfNull(elementTypes, nameof(elementTypes));

            return Task.FromResult(elementTypes.Where(e => ReportElementResult.IsFilterOnlyType(e.Id)));
        }

        private static ElementNode CreateNavigationNode(Stack<ReportElementNode> path, List<ElementNavigationInfo> navigationInfo, int limit)
        {
            // Popping consumes one path level. When the stack is then empty, this node is the
            // target and gets an empty child list.
            ReportElementNode currentNode = path.Pop();
            // The next path node is only peeked at here; the recursive CreateNavigationNode call
            // made inside GetChildren pops it.
            var children = path.Count == 0 ? new List<ElementNode>()
                : GetChildren(currentNode, path.Peek(), path, navigationInfo, limit);
            return new ElementNode(currentNode.Value, null, children, currentNode.HasChildren);
        }
        /// <summary>
        /// Splits the parent's children into consecutive batches of size limit, finds the batch
        /// that holds the target child, and returns only that batch. The target child alone is
        /// expanded further down the path. This relies on FirstChild and the NextSibling links
        /// following the same order as Children.
        /// </summary>
        private static List<ElementNode> GetChildren(ReportElementNode parent, ReportElementNode targetChild, 
            Stack<ReportElementNode> path, List<ElementNavigationInfo> navigationInfo, int limit)
        {
            // Assume this node is the parent of our target child and find what batch it is in
            int batchIndex = 0;
            int index = 0;
            ReportElementNode batchStart = parent.FirstChild;
            bool found = false;
            foreach (var node in parent.Children)
            {
                // Example: with limit 3 and children A, B, C, D, E and target E, index reaches 3
                // at D, so the batch index becomes 1 and the batch starts at D. The loop then
                // finds E, and the batch built below is D and E.
                if (index++ == limit)
                {
                    index = 1;
                    batchIndex++;
                    batchStart = node;
                }

                if (node.Value.Id == targetChild.Value.Id)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Target child is not our parent child, return empty collection
                return new List<ElementNode>();
            }
            // This entry is recorded before recursing into the target child, so parents appear in
            // navigationInfo from the start element downward.
            navigationInfo.Add(new ElementNavigationInfo(parent.Value.Id, batchIndex, parent.ChildrenCount));

            var batch = new List<ElementNode>(limit);
            ReportElementNode current = batchStart;
            // The loop stops at limit nodes or at the last sibling, whichever comes first, so the
            // final batch can be shorter.
            for (int i = 0; i < limit; i++)
            {
                // Ids are compared rather than node references. Only the target child is passed on
                // to CreateNavigationNode, which continues popping the shared path.
                if (current.Value.Id == targetChild.Value.Id)
                {
                    // Continue navigating down to the target child if it's in our path
                    batch.Add(CreateNavigationNode(path, navigationInfo, limit));
                }
                else
                {
                    // Add any non target children to the results
                    batch.Add(new ElementNode(current.Value, null, Array.Empty<ElementNode>(), current.HasChildren));
                }

                current = current.NextSibling;
                if (current == null)
                {
                    break;
                }
            }
            return batch;
        }

        private static bool IsDescendant(ReportElementNode anscestor, ReportElementNode descendant, out Stack<ReportElementNode> pathToRoot)
        {
            pathToRoot = new Stack<ReportElementNode>();
            pathToRoot.Push(descendant);
            // Walks up from the descendant's parent and pushes each ancestor until one with the
            // ancestor's id is found. The node itself is never compared, so a node does not count
            // as its own descendant.
            for (var node = descendant.Parent; node != null; node = node.Parent)
            {
                pathToRoot.Push(node);
                if (node.Value.Id == anscestor.Value.Id)
                {
                    return true;
                }
            }
            // If the root is passed without a match, the partial path is discarded and the out
            // value is null.
            pathToRoot = null;
            return false;
        }

        private Task<ElementAccessResult> SearchElementsAsyncCore(IEnumerable<ReportElementNode> nodes, ElementSearchOptions searchOptions,
            Identity searchScopeId, int offset, int limit)
        {
            int? knownCount;

            // A cached total for the same options and scope lets GetResultAndTotalCount stop as
            // soon as the requested page is full.
            if (this.searchTotalCounts.TryGetValue((searchOptions, searchScopeId), out int totalCount))
            {
                knownCount = totalCount;
            }
            else
            {
                knownCount = null;
            }

            var (total, searchResults) = GetResultAndTotalCount(nodes, searchOptions, knownCount, offset, limit);
            // The matches are wrapped as children of a synthetic root that has a null value and is
            // marked as having children.
            var searchResult = new ElementNode(null, null, searchResults, true);

            // If the count is unknown, add this to ensure faster paging if the user
            // performs another subsequent call with similar search options.
            if (knownCount == null)
            {
                // The total is added only on a cache miss, so the same key is never added twice
                // from here.
                searchTotalCounts.Add((searchOptions, searchScopeId), total);
            }

            return Task.FromResult(new ElementAccessResult(searchResult, total));
        }

        private static (int totalCount, IEnumerable<ElementNode> results) GetResultAndTotalCount(IEnumerable<ReportElementNode> nodes, 
            ElementSearchOptions searchOptions, int? knownCount, int offset, int limit)
        {
            int totalCount = 0;
            // The list is sized up front only for a finite limit, so an unlimited search does not
            // ask for int.MaxValue capacity.
            var results = limit < int.MaxValue ? new List<ElementNode>(limit) : new List<ElementNode>();

            var searchResults = nodes.Where(n => Matches(n, searchOptions));
            foreach (var node in searchResults)
            {
                // Every match is counted, including those before the offset and after the page, so
                // the total covers the whole search.
                ++totalCount;

                // The post-decrement skips the first offset matches. Example: with offset 2, limit
                // 2 and matches m1 to m5, m1 and m2 are skipped, m3 and m4 are kept, and the count
                // runs on to 5 unless a known total allows an early return at m4. A negative
                // offset acts like 0.
                if (offset-- <= 0 && results.Count < limit)
                {
                    results.Add(CreateSearchResultNode(node));

                    // If we have a limited number of node results and the total count
                    // of search results has already been computed, we can early exit
                    // enumerating w/o impacting accuracy.
                    if (results.Count == limit && knownCount != null)
                    {
                        return (knownCount.Value, results);
                    }
                }
            }

            return (totalCount, results);
        }

        private static ElementNode CreateSearchResultNode(ReportElementNode node, bool isParent = false)
        {
            // Create a corresponding search result node and bubble up the ancestry chain
            var parent = node.Parent != null ? CreateSearchResultNode(node.Parent, true) : null;
            return new ElementNode(node.Value, parent, null, isParent);
        }

        private static bool Matches(ReportElementNode node, ElementSearchOptions searchOptions)
        {
            bool MatchesName()
            {
                // The search text matches as a case-insensitive substring, so empty search text
                // matches every node.
                return node.Value.Name.Contains(searchOptions.SearchText, StringComparison.OrdinalIgnoreCase);
            }

            bool MatchesDescription()
            {
                return node.Value.Description.Contains(searchOptions.SearchText, StringComparison.OrdinalIgnoreCase);
            }

            // Any search type not listed here matches nothing.
            return searchOptions.SearchType switch
            {
                ElementSearchType.Name => MatchesName(),
                ElementSearchType.Description => MatchesDescription(),
                ElementSearchType.NameOrDescription => MatchesName() || MatchesDescription(),
                _ => false,
            };
        }

        private IEnumerable<ReportElementNode> GetElementNodes(IEnumerable<EntityIdentity> ids)
        {
            // Results keep the input order and repeated ids; ids with no node in the model are
            // skipped.
            foreach (var id in ids)
            {
                var node = GetElementNode(id);
                if (node != null)
                {
                    yield return node;
                }
            }
        }

        private ReportElementNode GetElementNode(EntityIdentity id)
        {
            return this.ReportElementResult.GetElementNode(id);
        }

        private static ElementNode TraverseTree(IReportElementNode node, ElementNavigationOptions options)
        {
            // Only the two known directions are handled; anything else throws below.
            if (options.Direction == NavigationDirection.TowardDescendant)
            {
                return TraverseDescendants(node, options);
            }
            else if (options.Direction == NavigationDirection.TowardAncestor)
            {
                return TraverseAncestors(node, options);
            }
            
            throw new NotSupportedException("Traversal with given navigation options is not supported.");
        }

        private static ElementNode TraverseDescendants(IReportElementNode node, ElementNavigationOptions options)
        {
            // With excluded intermediates, the returned node's children are a flat list: every
            // leaf below it when the level is int.MaxValue, or otherwise only the nodes exactly
            // that many levels down.
            if (options.ExcludeIntermediateElements)
            {
                if (options.NavigationLevel == int.MaxValue)
                {
                    return new ElementNode(node.Value, null, BuildLeafDescendants(node), node.HasChildren);
                }
                else
                {
                    return new ElementNode(node.Value, null, BuildLevelDescendants(node, options.NavigationLevel), node.HasChildren);
                }
            }

            // Without exclusion, the full nested subtree is built down to the given depth.
            return BuildAllDescendants(node, options.NavigationLevel);
        }

        private static ElementNode BuildAllDescendants(IReportElementNode currentNode, int level)
        {
            if (currentNode == null)
            {
                return null;
            }

            // Children are built lazily through Select, so deeper levels are built only when a
            // consumer enumerates them. Example: level 1 gives the node plus its children, each
            // with null children.
            return new ElementNode(currentNode.Value, null, Children(), currentNode.HasChildren);

            IEnumerable<ElementNode> Children()
            {
                if (level == 0)
                {
                    return null;
                }

                return currentNode.Children.Select(childNode => BuildAllDescendants(childNode, level - 1));
            }
        }

        /// <summary>
        /// Yields leaves in depth-first order. Example: for R with children A (holding A1 and A2)
        /// and B, it yields A1, A2 and B. A start node with no children yields itself.
        /// </summary>
        private static IEnumerable<ElementNode> BuildLeafDescendants(IReportElementNode currentNode)
        {
            if (currentNode == null)
            {
                yield break;
            }

            bool hasChildren = false;

            foreach (var childNode in currentNode.Children)
            {
                hasChildren = true;

                foreach (var childElement in BuildLeafDescendants(childNode))
                {
                    yield return childElement;
                }
            }

            if (!hasChildren)
            {
                yield return new ElementNode(currentNode.Value);
            }
        }

        /// <summary>
        /// Yields only the nodes exactly level steps below the start, with level 0 yielding the
        /// start itself. Branches that end earlier contribute nothing, and a negative level yields
        /// nothing.
        /// </summary>
        private static IEnumerable<ElementNode> BuildLevelDescendants(IReportElementNode currentNode, int level)
        {
            if (currentNode != null)
            {
                if (level < 0)
                {
                    yield break;    
                }

                if (level == 0)
                {
                    yield return new ElementNode(currentNode.Value);
                }
                else
                {
                    foreach (var childNode in currentNode.Children)
                    {
                        foreach (var childElement in BuildLevelDescendants(childNode, level - 1))
                        {
                            yield return childElement;
                        }
                    }
                }
            }
        }

        private static ElementNode TraverseAncestors(IReportElementNode node, ElementNavigationOptions options)
        {
            // Builds the result as a chain of parent links rather than children.
            return BuildAncestors(node, options.NavigationLevel, options.ExcludeIntermediateElements);
        }

        private static ElementNode BuildAncestors(IReportElementNode currentNode, int currentLevel, bool excludeIntermediate)
        {
            // A negative level, or walking past a root, ends the chain with a null parent.
            if (currentNode == null || currentLevel < 0)
            {
                return null;
            }

            if (excludeIntermediate)
            {
                if (currentLevel == 0)
                {
                    // At level 0, only the node itself is returned, with no ancestor attached.
                    return new ElementNode(currentNode.Value, null, null, currentNode.HasChildren);
                }
                else
                {
                    var startingNode = currentNode;

                    // Climbs at most currentLevel steps and stops early at a root. Example: from
                    // C, whose parent is B and whose grandparent is A, level 2 gives C linked
                    // straight to A. If C has no parent, the loop stops at once and C is returned
                    // as its own ancestor.
                    for (; currentLevel != 0; currentLevel--)
                    {
                        if (currentNode.Parent == null)
                        {
                            break;
                        }

                        currentNode = currentNode.Parent;
                    }

                    return new ElementNode(startingNode.Value,
                        new ElementNode(currentNode.Value, null, null, currentNode.HasChildren), null, startingNode.HasChildren);
                }
            }
            else
            {
                // Without exclusion, every ancestor up to currentLevel steps is rebuilt and linked
                // in turn, so level 2 from C gives C, then B, then A.
                var parent = BuildAncestors(currentNode.Parent, currentLevel - 1, excludeIntermediate);
                return new ElementNode(currentNode.Value, parent, null, currentNode.HasChildren);
            }
        }

        /// <param name="node">The root node of the tree to traverse. Can be null.</param>
        /// <returns>Deepest path to leaf with the designated type</returns>
        private static int GetDepthInternal<T>(IReportElementNode node) where T : IReportElement<EntityIdentity>
        {
            // Null nodes and nodes without children both have depth 0.
            if (node == null || !node.HasChildren)
            {
                return 0;
            }

            // The int.MinValue start never reaches the return below. If no child exists,
            // isDescendantType stays false and the method returns 0 before adding 1.
            int maxChildDepth = int.MinValue;
            bool isDescendantType = false;

            foreach (var child in node.Children)
            {
                // Determine if current node is a descendant of the provided type & record the result
                if (!isDescendantType && child.Value is T)
                {
                    isDescendantType = true;
                }

                // Get the max depth from the children nodes
                var childResult = GetDepthInternal<T>(child);
                if (childResult > maxChildDepth)
                {
                    maxChildDepth = childResult;
                }
            }

            // If no direct child is of type T, the depth is 0 even when deeper nodes would
            // qualify. Example: a node with one T child that has one T leaf child gets depth 2.
            if (!isDescendantType)
            {
                return 0;
            }

            return maxChildDepth + 1;
        }
    }
}
