/*
 * Turns a set of report element nodes into a tree of selectable, expandable IdentityTreeItem
 * objects for display. The public entry points check their input, fall back to default options and
 * pass the root nodes to a private recursive builder. For each node, the builder applies the
 * filters and creates the item. Under calendar and time hierarchy groups it can put relative-time
 * and date-part nodes first, then it applies selection and expansion and recurses into the
 * children. Item ids come from one static counter passed by ref, and the result also reports how
 * many top-level nodes were skipped.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;


namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    using System;

    /// <summary>
    /// Helper class to build an element tree.
    /// </summary>
    public static class ElementTreeHelper
    {
        /// <summary>
        /// Starts at 0 and is never reset here, and CreateElement pre-increments it, so the first
        /// item ever built gets id 1 and each later tree continues from the last id handed out.
        /// </summary>
        private static int idCounter = 0;

        /// <summary>
        /// Creates an element tree based on the given tree build info.
        /// </summary>
        /// <param name="treeBuildInfo">The <see cref="ElementTreeBuildInfo"/> to build the tree.</param>
        /// <param name="options"> Options for the tree building </param>
        /// <returns>An element tree.</returns>
        public static System.Collections.ObjectModel.Collection<ITreeItem> CreateTree(
            ElementTreeBuildInfo treeBuildInfo, ElementTreeHelperOptions options)
        {
            // Only the built items are returned; the skipped-node count is dropped.
            return CreateTreeItems(treeBuildInfo, options).Children;
        }

        
        /// <summary>
        /// Also returns how many top-level nodes were filtered out, which paging callers subtract
        /// from a server-side total.
        /// </summary>
        public static CreateTreeResult CreateTreeItems(ElementTreeBuildInfo treeBuildInfo, ElementTreeHelperOptions options)
        {
            if (treeBuildInfo == null)
            {
                throw new ArgumentNullException(nameof(treeBuildInfo));
            }

            // Null options act like empty identity sets with no flags, so nothing is excluded,
            // selected or expanded and no special nodes are added.
            options ??= new ElementTreeHelperOptions();
            return CreateTree(treeBuildInfo, treeBuildInfo.Nodes, options, ref idCounter, treeBuildInfo.Parent);
        }

        private static CreateTreeResult CreateTree(ElementTreeBuildInfo treeBuildInfo, IEnumerable<IReportElementNode> nodes, ElementTreeHelperOptions options, ref int counter, ITreeItem parent)
        {
            // When a parent is given, its own Children collection is filled directly, so the
            // returned collection is parent.Children itself.
            var collection = parent?.Children ?? new System.Collections.ObjectModel.Collection<ITreeItem>();
            var totalCount = 0;

            foreach (var node in nodes)
            {
                // Counted before any filter, so the final difference is the skipped count; e.g. 5
                // nodes with 2 hidden or excluded give 3 items and a difference of 2, if the
                // collection started empty.
                totalCount++;
                if (node.Value.NotForDisplay)
                {
                    continue;
                }

                var typeGroup = node.Value as ReportElementTypeGroup;
                if (typeGroup != null
                     && options.TreeOptions.HasFlag(ElementTreeContentOptions.ApplyLabelsGroup)
                     && typeGroup.KnownElementType == KnownElementType.LabelGroup)
                {
                    // The label type can be applied to all sheet types (instead of being assigned to account & flow types exclusively in SM)
                    // Do not display this node as it doesn't make sense to additionally override a label for particulary account or flow type.
                    continue;
                }
                
                // Matched on the node's own Id, so excluding an identity also drops its whole
                // subtree.
                if (options.ExcludedTypeIdentities.Contains(node.Value.Id))
                {
                    continue;
                }

                if (options.TreeOptions.HasFlag(ElementTreeContentOptions.ExcludeFilterOnly) && typeGroup is {FilterOnly:true} )
                {
                    continue;
                }

                // Created before the children are resolved because it serves as the parent for the
                // recursive call below.
                var currentItem = CreateElement(node.Value, ref counter, options, parent);
                // A null Children is treated as empty; HasChildren is still checked later to
                // decide whether the item is expandable.
                var children = node.Children ?? Array.Empty<IReportElementNode>();

                if (typeGroup != null)
                {
                    var calendarId = (node.Value as ReportElementCalendarGroup)?.CalendarId;
                    TimeHierarchyIdentity timeHierachyIdentity = null;
                    bool currentIsTimeHierachyGroup = false;
                    bool currentIsDefaultTimeHierachyGroup = false;

                    // A calendar group whose children include time hierarchy groups only contains
                    // them, so the special nodes go under those hierarchies instead; a calendar
                    // group without such children is treated as the default hierarchy itself.
                    if (calendarId != null)
                    {
                        if (children.Any(n => n.Value is ReportElementTimeHierarchyGroup))
                        {
                            currentIsTimeHierachyGroup = true;
                        }
                        else
                        {
                            currentIsDefaultTimeHierachyGroup = true;
                        }
                    }
                    else if (node.Value is ReportElementTimeHierarchyGroup timeHierarchyGroup)
                    {
                        // A time hierarchy group supplies its own calendar and identity, and
                        // counts as the default only when its identity says so.
                        currentIsDefaultTimeHierachyGroup = timeHierarchyGroup.TimeHierarchyIdentity.IsDefault;
                        calendarId = timeHierarchyGroup.CalendarId;
                        timeHierachyIdentity = timeHierarchyGroup.TimeHierarchyIdentity;
                    }

                    // Add special element nodes (RelativeTime, DatePart) only to the root time hierarchy (default or generated)
                    if (!(currentIsTimeHierachyGroup) && calendarId != null)
                    {
                        // Collected first so they can be put ahead of the children as a block;
                        // e.g. a default calendar group with AddRelativeTime and AddDatePart set
                        // ends with children [relative time, date part, original children...].
                        List<ReportElementNode> specialElements = new List<ReportElementNode>();
                        // Relative time element node
                        if (options.TreeOptions.HasFlag(ElementTreeContentOptions.AddRelativeTime))
                        {
                            // Relative time needs the concrete ReportElementNode, so other node
                            // implementations get no relative time child.
                            if (node is ReportElementNode r)
                            {
                                var relative =
                                    treeBuildInfo.CalendarManager.CreateRelativeTimeElementNode(r, calendarId, Strings.RelativeTimeElementNodeName, treeBuildInfo.DefaultReportDate, timeHierachyIdentity);
                                specialElements.Add(relative);
                            }
                        }

                        // Add date part node
                        if (currentIsDefaultTimeHierachyGroup && options.TreeOptions.HasFlag(ElementTreeContentOptions.AddDatePart))
                        {
                            var datePart =
                                treeBuildInfo.CalendarManager.CreateDatePartElementNode(calendarId, Strings.DatePartElementNodeName, timeHierachyIdentity);

                            // The calendar manager may return null, and then no date part is
                            // added.
                            if (datePart != null)
                            {
                                specialElements.Add(datePart);
                            }
                        }

                        if (specialElements.Count > 0)
                        {
                            // Put specialElements to children
                            children = specialElements.Concat(children);
                        }
                    }
                }

                // Selection and expansion are applied to matching items at every depth, not only
                // at the top level.
                if (options.SelectedIdentities.Contains(node.Value.Id))
                {
                    SetSelection(currentItem, options.SelectionType);
                }

                if (options.ExpandedNodeIdentities.Contains(node.Value.Id))
                {
                    currentItem.Expanded = true;
                }

                switch (node.Value.Id)
                {
                    // Leaf elements are selectable; whether more than one can be picked per
                    // coordinate depends on the element type.
                    case ReportElementIdentity id:
                        currentItem.Selectable = true;
                        currentItem.AllowOnlySingleSelection = id.ElementType.PreventMultiplePerCoordinate;
                        if (node.Value is ReportElement element)
                        {
                            currentItem.Description = element.ReviewName;
                        }
                        break;
                    default:
                        // Groups are selectable only when CanAddToTheReport is true; a non-group
                        // value or a false flag leaves SelectableGroup false.
                        currentItem.SelectableGroup = (node.Value as ReportElementGroup)?.CanAddToTheReport == true;
                        break;
                }
                // HasChildren keeps a node expandable even when its Children are null, so its
                // children can be fetched separately, as the provider's child queries do.
                currentItem.IsExpandable = node.HasChildren || children.Any();
                // The nested result is ignored: child items land in currentItem.Children, and the
                // skipped count covers only this level.
                CreateTree(treeBuildInfo, children, options, ref counter, currentItem);
                collection.Add(currentItem);
            }

            return new CreateTreeResult(collection, totalCount - collection.Count);
        }
        
        private static void SetSelection(IdentityTreeItem item, ElementTreeSelectionType selectionType)
        {
            if (item == null)
            {
                return;
            }

            // Only the Selected and Paint modes change the item; any other SelectionType leaves it
            // untouched.
            switch (selectionType)
            {
                case ElementTreeSelectionType.Selected:
                    item.Selected = true;
                    break;
                case ElementTreeSelectionType.Paint:
                    item.ToggleState = ToggleState.On;
                    break;
            }
        }

        private static IdentityTreeItem CreateElement(IReportElement<Identity> node, ref int counter, ElementTreeHelperOptions options, ITreeItem parent = null)
        {
            var item = parent != null
                    ? new IdentityTreeItem(node.Name, ++counter, parent, node.Id)
                    : new IdentityTreeItem(node.Name, ++counter, node.Id);
            
            if(options != null)
            {
                ApplyOptions(item, options, parent);
            }

            return item;
        }

        private static void ApplyOptions(IdentityTreeItem item, ElementTreeHelperOptions options, ITreeItem parent)
        {
            // Only parentless items count as roots, so ExpandRootNodes has no effect when the
            // build starts under treeBuildInfo.Parent.
            if (parent == null && options.ExpandRootNodes)
            {
                item.Expanded = true;
            }
        }
    }
}
