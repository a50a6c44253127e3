/*
 * Builds a display tree of entity-identity items from report element nodes, walking them depth
 * first and applying filter, selection, expansion and calendar options as it goes. The public
 * entry point starts a shared counter at zero and recurses through a private builder. For each
 * node the builder creates an item and works out its child nodes, possibly prefixed with synthetic
 * relative-time and date-part nodes for calendar and time-hierarchy groups. It then descends into
 * those child nodes. Items under a parent go into the parent's Children collection, and the
 * root-level collection is what the caller gets back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public static class ElementTreeHelper
    {
        public static Collection<ITreeItem> CreateTree(ElementTreeBuildInfo treeBuildInfo, ElementTreeHelperOptions options)
        {
            if (treeBuildInfo == null)
            {
                throw new ArgumentNullException("treeBuildInfo");
            }
            if (options == null)
            {
                // Null options fall back to defaults so the builder never has to check for them.
                options = new ElementTreeHelperOptions();
            }

            int counter = 0;
            // The counter is passed by reference so every item in the whole tree gets a distinct
            // number in creation order.
            return CreateTree<EntityIdentity>(treeBuildInfo, treeBuildInfo.ElementResult.ElementTrees, options, ref counter, new Collection<ITreeItem>(), null);
        }

        private static Collection<ITreeItem> CreateTree<TValue>(
            ElementTreeBuildInfo treeBuildInfo,
            IEnumerable<ReportElementNode> nodes, 
            ElementTreeHelperOptions options,
            ref int counter,
            ICollection<ITreeItem> collection, ITreeItem parent)
                where TValue : class
        {
            // Children go into the parent's own collection when it has one; at the root, or when
            // that collection is null, a fresh collection receives them.
            var treeItems = parent != null ? parent.Children : null;
            if (treeItems == null)
            {
                treeItems = new Collection<ITreeItem>();
            }
            
            var children = treeItems;

            foreach (var node in nodes)
            {
                // Nodes flagged NotForDisplay are dropped together with their whole subtree, since
                // recursion happens only for kept nodes.
                if (node.Value.NotForDisplay)
                {
                    continue;
                }

                var typeGroup = node.Value as ReportElementTypeGroup;
                if (typeGroup != null)
                {
                    // Do not populate the input types if showing totals only.
                    if (options.TreeOptions.HasFlag(ElementTreeContentOptions.TotalsOnly))
                    {
                        // With TotalsOnly set, type groups whose element type is an input leaf are
                        // skipped, along with their subtree.
                        var elementType = treeBuildInfo.ElementResult.GetElementType(node.Value.Id);
                        if (elementType?.KnownElementType == KnownElementType.InputLeaf)
                        {
                            continue;
                        }
                    }

                    // Type groups are also skipped when listed in ExcludedTypeIdentities, or when
                    // AddableOnly is set and the group is filter-only.
                    if (options.ExcludedTypeIdentities.Contains(node.Value.Id) ||
                        (options.TreeOptions.HasFlag(ElementTreeContentOptions.AddableOnly) && typeGroup.FilterOnly))
                    {
                        continue;
                    }
                }

                var item = CreateElement<TValue>(node.Value, ref counter, options, parent);
                var childNodes = node.Children;

                if (typeGroup != null)
                {
                    CalendarIdentity calendarId = (node.Value as ReportElementCalendarGroup)?.CalendarId;
                    TimeHierarchyIdentity expectedTimeHierarchyId = null;

                    var containsStandardDatePart = false;
                    var hasExplicitDefault = false;

                    // A calendar group that already has a time-hierarchy child gets no synthetic
                    // nodes; one without such a child is treated as having an explicit default. A
                    // time-hierarchy group supplies its own calendar and hierarchy, and counts as
                    // an explicit default only when its identity is the default one.
                    if (calendarId != null)
                    {
                        if (node.Children.Any((n) => n.Value is ReportElementTimeHierarchyGroup))
                        {
                            containsStandardDatePart = true;
                        }
                        else
                        {
                            hasExplicitDefault = true;
                        }
                    }
                    else
                    {
                        var timeHierNode = node.Value as ReportElementTimeHierarchyGroup;
                        if (timeHierNode != null)
                        {
                            hasExplicitDefault = timeHierNode.TimeHierarchyIdentity.IsDefault;
                            calendarId = timeHierNode.CalendarId;
                            expectedTimeHierarchyId = timeHierNode.TimeHierarchyIdentity;
                        }
                    }

                    if (!containsStandardDatePart && calendarId != null)
                    {
                        var calendarChildren = new List<ReportElementNode>();

                        // When RelativeTimeOptions is set, the relative-time node is built from
                        // the current node, the calendar and the default report date, and added
                        // unconditionally.
                        if (options.TreeOptions.HasFlag(ElementTreeContentOptions.RelativeTimeOptions))
                        {
                            // Add a duplicated "Relative Time" node as first child
                            var dateParts = treeBuildInfo.CalendarManager.CreateRelativeTimeElementNode(node,
                                calendarId, strings.RelativeTimeElementNodeName,
                                treeBuildInfo.DefaultReportDate, expectedTimeHierarchyId);
                            calendarChildren.Add(dateParts);
                        }

                        if (hasExplicitDefault && options.TreeOptions.HasFlag(ElementTreeContentOptions.StandardTimeHierarchies))
                        {
                            // Add a "StandardDatePart" node
                            var dateParts = treeBuildInfo.CalendarManager.CreateDatePartElementNode(calendarId, 
                                strings.DatePartElementNodeName, expectedTimeHierarchyId);
                            // A date-part node is added only when the calendar manager returns
                            // one.
                            if (dateParts != null)
                            {
                                calendarChildren.Add(dateParts);
                            }
                        }
                      
                        if (calendarChildren.Count > 0)
                        {
                            // Synthetic nodes come first: relative time, then date part, then the
                            // node's real children.
                            childNodes = calendarChildren.Concat(node.Children);
                        }
                    }
                }
                
                // Selection and expansion are keyed on the node's identity, looked up in the
                // option sets.
                if (options.SelectedIdentities.Contains(node.Value.Id))
                {
                    SetSelection<TValue>(item, options.SelectionType);
                }


                if (options.ExpandedNodeIdentities.Contains(node.Value.Id))
                {
                    item.Expanded = true;
                }

                var treeElement = node.Value.Id as ReportElementIdentity;
                if (treeElement != null)
                {
                    item.Selectable = true;
                    // Element identities are selectable leaves; PreventMultiplePerCoordinate on
                    // the element type limits them to a single selection.
                    item.AllowOnlySingleSelection = treeElement.ElementType.PreventMultiplePerCoordinate;

                    var element = node.Value as ReportElement;
                    if (element != null)
                    {
                        item.Description = element.ReviewName;
                    }
                }
                else
                {
                    // Non-element nodes are selectable as a group only when they are report
                    // element groups that CanAddToTheReport; any other node type gets false.
                    item.SelectableGroup = (node.Value as ElvaVio.Reporting.DataAdapter.ReportElementGroup)?.CanAddToTheReport ?? false;
                }

                if (collection != null)
                {
                    collection.Add(item);
                }

                // Children are built before the item is added to its siblings, so the item's
                // subtree is complete when it is attached.
                CreateTree<TValue>(treeBuildInfo, childNodes, options, ref counter, collection, item);
                children.Add(item);
            }

            return children;
        }

        private static void SetSelection<TValue>(ITreeItem item, ElementTreeSelectionType selectionType)
                where TValue : class
        {
            if (item == null)
            {
                return;
            }

            // Self marks just the item as selected while All switches its toggle state on; other
            // selection types leave the item untouched.
            switch (selectionType)
            {
                case ElementTreeSelectionType.Self:
                    item.Selected = true;
                    break;
                case ElementTreeSelectionType.All:
                    item.ToggleState = ToggleState.On;
                    break;
            }
        }

        private static EntityIdentityTreeItem CreateElement<TValue>(IReportElement<EntityIdentity> node, ref int counter, ElementTreeHelperOptions options, ITreeItem parent = null)
                where TValue : class
        {
            EntityIdentityTreeItem newItem;
            if (parent != null)
            {
                // Pre-increment means numbering starts at 1: a root A with child B followed by
                // root C yields A=1, B=2, C=3.
                newItem = new EntityIdentityTreeItem(node.Name, ++counter, parent as EntityIdentityTreeItem, node.Id);
            }
            else
            {
                newItem = new EntityIdentityTreeItem(node.Name, ++counter, node.Id);
            }

            if (options != null)
            {
                ApplyOptions(newItem, options, parent);
            }

            return newItem;
        }

        private static void ApplyOptions(ITreeItem item, ElementTreeHelperOptions options, ITreeItem parent)
        {
            // Only root items are expanded by ExpandRootNodes; deeper items are expanded solely
            // through ExpandedNodeIdentities.
            if (parent == null && options.ExpandRootNodes)
            {
                item.Expanded = true;
            }
        }
    }
}
