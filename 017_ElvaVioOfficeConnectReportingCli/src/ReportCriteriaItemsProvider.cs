using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A provider of criteria items, optionally arranged in a hierarchical structure of parent/child relationships. 
    /// </summary>
    /// <typeparam name="T">Type of criteria items that can either be strictly-related element values, or
    /// themselves be a subsidiary selection container (e.g. Measure items.)</typeparam>
    public abstract class ReportCriteriaItemsProvider<T>
    {
        #region properties

        /// <summary>
        /// Backing <see cref="IReportElementAccess"/> instance.
        /// </summary>
        protected abstract IReportElementAccess ElementAccess { get; }

        /// <summary>
        /// Backing <see cref="DataInstance"/> instance.
        /// </summary>
        protected abstract DataInstance DataInstance { get; }

        #endregion

        #region defaults

        /// <summary>
        /// Attaches <paramref name="child"/> to
        /// <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        protected abstract void OnChildCreated(T parent, T child);

        /// <summary>
        /// Creates a new element item from the given arguments.
        /// </summary>
        /// <param name="elementSet"></param>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <param name="identity"></param>
        /// <param name="includeParentTypes"></param>
        /// <param name="treeId"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        protected abstract T CreateElementItem(ReportElementSet elementSet,
            ReportElement element, ReportElementType type, ReportElementIdentity identity, 
            bool includeParentTypes, int treeId, T parent = default);

        /// <summary>
        /// Creates a new parent item in the set (e.g. Measure): In which case
        /// <paramref name="elementType"/> will never be null.
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="treeId"></param>
        /// <returns></returns>
        protected abstract T CreateTypeItem(ReportElementType elementType, int treeId);

        #endregion

        /// <summary>
        /// Converts a <paramref name="criteria"/> instance into a set of <typeparamref name="T"/>
        /// value instances that represent criteria selections.
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="includeParentTypes">When true, all element type parent nodes will be included.</param>
        /// <param name="includeUnknownElements">When true, unknown elements will be included.</param>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetCriteriaItems(ReportCriteria criteria, bool includeParentTypes, 
            bool includeUnknownElements)
        {
            // An ObservableCollection lets a bound view follow the items as they are added; an
            // empty collection is returned when the criteria, its element set or its identities
            // are missing.
            var items = new ObservableCollection<T>();
            var elementSet = GetElementSet(criteria, DataInstance);
            var elements = elementSet?.ElementIdentities().ToList() ?? new List<ReportElementIdentity>();
            int treeId = 0;

            // Returning here skips both element-access lookups when there is nothing to show.
            if (elements.Count == 0) return items;

            // Maps an element type id, or the identity of an element whose node has children, to
            // the item that later items attach under.
            var parentNodesLookup = new Dictionary<Identity, T>();
            IKeyedResult<Identity, IReportElementNode> nodeResult =
                null;
            IKeyedResult<Identity, ReportElementType> typeResult =
                null;
            // Nodes for all elements are fetched in one call on first use and cached in
            // nodeResult, so the loop never asks again.
            async Task<IKeyedResult<Identity, IReportElementNode>> GetNodes()
                => nodeResult ?? (nodeResult = await ElementAccess.GetNodesAsync(elements).ConfigureAwait(false));
            // Types are fetched only if some element lacks its type on the node, then cached the
            // same way.
            async Task<IKeyedResult<Identity, ReportElementType>> GetTypes()
                => typeResult ?? (typeResult = await ElementAccess.GetElementTypesAsync(elementSet.ElementTypes().Select(t => t.Id)).ConfigureAwait(false));
           
           // A node's own parent item is tried first, then the item for its type; so a child shows
           // under its parent element when that element was already placed, otherwise under its
           // type.
           bool CanHaveParentNode(IReportElementNode node, ReportElementType type, out T parentNode)
                => node?.Parent != null && parentNodesLookup
                    .TryGetValue(node.Parent.Value.Id, out parentNode)
                || parentNodesLookup.TryGetValue(type.Id, out parentNode);

            // Order matters: a parent element must come before its children, or the child finds no
            // lookup entry and falls back to its type item.
            var elementIdentities = await ElementAccess.OrderElementIdentities(elements).ConfigureAwait(false);
            T previousTreeItem = default;
            foreach (var identity in elementIdentities)
            {
                var results = await GetNodes().ConfigureAwait(false);
                results.TryGetResult(identity, out IReportElementNode node);
                var element = node?.Value as ReportElement;

                // An element with no node, or whose node value is not a ReportElement, is dropped
                // unless unknown elements are asked for; then it is kept with a null element.
                if (element == null && !includeUnknownElements) continue;

                var elId = (node?.Value.Id as ReportElementIdentity);
                var type = elId?.ElementType;
                if (type == null)
                {
                    var typeResults = await GetTypes().ConfigureAwait(false);
                    // If the type is found nowhere, the type carried by the identity itself is
                    // used.
                    if (!typeResults.TryGetResult(identity.ElementType.Id, out type))
                        type = identity.ElementType;
                }

                T item;
                if (includeParentTypes)
                {
                    if (!CanHaveParentNode(node, type, out T parentNode))
                    {
                        // treeId counts up across type and element items alike, so a type item and
                        // its first element get consecutive ids, e.g. 0 and 1.
                        parentNode = CreateTypeItem(type, treeId++);
                        items.Add(parentNode);
                        // Add throws on a duplicate key; this is reached only when no entry for
                        // the type id exists yet.
                        parentNodesLookup.Add(type.Id, parentNode);
                    }
                    item = CreateElementItem(elementSet, element, type, identity, includeParentTypes, treeId++, parentNode);
                    OnChildCreated(parentNode, item);
                }
                else
                {
                    item = CreateElementItem(elementSet, element, type, identity, includeParentTypes, treeId++);
                    // previousTreeItem is never reassigned here, so this hook always receives its
                    // default value.
                    OnSiblingCreated(item, previousTreeItem);

                    items.Add(item);
                }

                // Add throws if the same identity with children appears twice in the ordered list.
                if (node != null && node.HasChildren) parentNodesLookup.Add(identity, item);
            }

            return items;
        }

        /// <summary>
        /// Flat-list hook; the base does nothing.
        /// </summary>
        protected virtual void OnSiblingCreated(T item, T previousTreeItem)
        {

        }

        static ReportElementSet GetElementSet(ReportCriteria criteria, DataInstance dataInstance)
            => criteria?.GetElementSet(dataInstance);
    }
}
