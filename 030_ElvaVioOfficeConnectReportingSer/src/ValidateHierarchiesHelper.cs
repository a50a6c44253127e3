using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal static class ValidateHierarchiesHelper
    {
        /// <summary>
        /// Gets the hierarchy locations which have broken hierarchy layouts
        /// </summary>
        /// <param name="reportSheetDefinition">The report sheet definition which holds the reported locations.</param>
        /// <param name="locations">The locations to check for validity.</param>
        /// <returns>The invalid hierarchy parts.</returns>
        public static IEnumerable<Location> GetInvalidHierarchies(ReportSheetDefinition reportSheetDefinition, IEnumerable<Location> locations)
        {
            if (reportSheetDefinition == null)
            {
                throw new ArgumentNullException("reportSheetDefinition");
            }

            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            if (!reportSheetDefinition.HasHierarchies)
            {
                return Enumerable.Empty<Location>();
            }

            // Find the parents of the locations
            HashSet<Location> hierarchyRoots = new HashSet<Location>();
            foreach (var location in locations)
            {
                // Locations with no root are skipped and can never be reported.
                var root = reportSheetDefinition.GetRoot(location)?.Location;
                if (root != null)
                {
                    hierarchyRoots.Add(root);
                }
            }

            // For each unique parent we need to expand it to determine it's hierarchy structure.
            List<Location> invalidHierarchyRoots = new List<Location>();
            foreach (var root in hierarchyRoots)
            {
                LinkedList<Location> hierarchyFlatList = new LinkedList<Location>();
                LinkedListNode<Location> parentNode = new LinkedListNode<Location>(root);
                hierarchyFlatList.AddFirst(parentNode);
                BuildHierarchyList(reportSheetDefinition, parentNode, new Dictionary<Location, LinkedListNode<Location>>(), hierarchyFlatList);

                LinkedListNode<Location> prevNode = null;
                for (LinkedListNode<Location> node = hierarchyFlatList.First; node != null; node = node.Next)
                {
                    if (prevNode != null)
                    {
                        CellAddress prevAddress = prevNode.Value.GetCellAddress();
                        CellAddress nextAddress = node.Value.GetCellAddress();
                        if (!prevAddress.IsContiguous(nextAddress))
                        {
                            invalidHierarchyRoots.Add(root);
                            break;
                        }
                    }

                    prevNode = node;
                }
            }

            // Only roots are returned, not the individual out-of-place parts.
            return invalidHierarchyRoots;
        }

        /// <summary>
        /// Builds a flat list of report parts that represent how the hierarchy parts are tiled.
        /// </summary>
        /// <param name="reportSheetDefinition">Gives us the report element and grouping information of the report.</param>
        /// <param name="currentNode">The current node we are building children of.</param>
        /// <param name="hierarchyNodes">A cache tree of the current nodes.</param>
        /// <param name="resultList">The flat tile list of all the parts.</param>
        private static void BuildHierarchyList(
            ReportSheetDefinition reportSheetDefinition,
            LinkedListNode<Location> currentNode,
            Dictionary<Location, LinkedListNode<Location>> hierarchyNodes,
            LinkedList<Location> resultList)
        {
            Location parentLocation = currentNode.Value;

            IEnumerable<Location> children = reportSheetDefinition.GetChildParts(parentLocation).Select(x => x.Location);
            
            // Options are inherited from the nearest ancestor that has them. If no ancestor has
            // any, the whole validation throws.
            HierarchyOptions hierarchyOptions = GetHierarchyOptions(reportSheetDefinition, parentLocation);
            if (hierarchyOptions == null)
            {
                throw new InvalidOperationException("Can't update locations of a hierarchy with no HierarchyOptions.");
            }

            foreach (var child in children)
            {
                // Place the current child on one side of the parent depending on where it expands
                LinkedListNode<Location> childNode = hierarchyOptions.ExpandAfter ? resultList.AddAfter(currentNode, child) : resultList.AddBefore(currentNode, child);

                // Update our cached parent.
                currentNode = childNode;
                // Dictionary.Add throws if the same location shows up twice in the tree.
                hierarchyNodes.Add(child, childNode);
            }

            // Children are expanded only after all siblings are placed, so each child's
            // descendants go right next to that child and not after its last sibling.
            foreach (var child in children)
            {
                // Grab our cached parent and continue to iterate.
                LinkedListNode<Location> childCurrentNode = hierarchyNodes[child];
                BuildHierarchyList(reportSheetDefinition, childCurrentNode, hierarchyNodes, resultList);
            }
        }

        private static HierarchyOptions GetHierarchyOptions(ReportSheetDefinition sheetDefintion, Location location)
        {
            var hierarchyOptions = sheetDefintion.GetHierarchyOptions(location);
            if (hierarchyOptions == null)
            {
                var parent = sheetDefintion.GetParent(location);
                if (parent != null)
                {
                    hierarchyOptions = GetHierarchyOptions(sheetDefintion, parent.Location);
                }
            }

            return hierarchyOptions;
        }
    }
}
