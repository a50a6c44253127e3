namespace ElvaVio.OfficeConnect.Reporting.DocumentModel {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using ElvaVio.Common;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;



    /// <summary>
    /// Represents a report sheet definition with DataValue parts and formatting.
    /// </summary>
    public class ReportSheetDefinition : SheetDefinition<ReportPart>, ICriteriaDefinition {
        /// <summary>
        /// Sheets with more than this many parts are treated as very large. At exactly 10,000
        /// parts, IsVeryLargeSheet is false.
        /// </summary>
        private const int VeryLargeSheetThreshold = 10_000;
        private const string IsCriteriaEnabledElementName = "isCriteriaEnabled";
        private const string LastRefreshTimeElementName = "lastRefreshTime";
        private const string ShowContentIntersectionsElementName = "showContentIntersections";

        private const string HasChangesElementName = "hasChanges";

        private ReportGroupCollection reportGroups = new ReportGroupCollection();

        // Temporary dictionary for quick access to group based on part location, should not be serialized out
        private readonly Dictionary<Location, ReportGroup> locationToGroup = new Dictionary<Location, ReportGroup>();

        /// <summary>
        /// Recursive data structure of parts connected as tree or multiple trees.
        /// </summary>
        private readonly HierarchicalSet<ReportPartNode> partNodes = new HierarchicalSet<ReportPartNode>(
                                    new GenericEqualityComparer<ReportPartNode>(w => w.Part.Id));


        /// <summary>
        /// Gets the name of the root xml parent element.
        /// </summary>
        /// <value>The name of the XML element.</value>
        public override string ElementName {
            get { return "reportSheetDefinition"; }
        }

        /// <summary>
        /// The criteria used to generate the sheet.
        /// </summary>
        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Indicates whether the top headers criteria is enabled.
        /// </summary>
        public bool IsCriteriaEnabled { get; set; }

        /// <summary>
        /// The time when the sheet was last refreshed.
        /// </summary>
        public DateTime LastRefreshTime { get; set; }

        /// <summary>
        /// Indicates whether the sheet definition has unsynced Reporting Options.  This flag is
        /// used at server-side to determine whether to push changes to server.  The refresh
        /// engine can use this as a hint for whether or not sheets need to be refreshed to reflect
        /// any changes in reporting options.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Show intersections of values from dimensions for each source of data. Depends on the preferences and is used for assigned roles.
        /// </summary>
        public bool ShowContentIntersections { get; set; }

        /// <summary>
        /// Identifies whether or not it's a large sheet (more then <c>VeryLargeSheetThreshold</c>).
        /// </summary>
        public bool IsVeryLargeSheet {
            get { return PartCount > VeryLargeSheetThreshold; }
        }


        /// <summary>
        /// Returns a list of user-defined collections of report parts.
        /// </summary>
        public IEnumerable<ReportGroup> Groups { get { return this.reportGroups; } }

        /// <summary>
        /// Indicates whether there are any report groups or not.
        /// </summary>
        public bool HasGroups { get { return this.reportGroups.Count > 0; } }

        public IEnumerable<Location> HiddenLocations { get; set; } 

        /// <summary>
        /// Indicates if there is any hierarchy defined in this sheet.
        /// </summary>
        public bool HasHierarchies
        {
            get
            {
                return this.partNodes.Any();
            }
        }

        /// <summary>
        /// Return the list of row or column parts that form the hierarchies.
        /// These may overlap or form smaller hierarchies inside others.
        /// </summary>
        public IEnumerable<ReportPart> HierarchyRootParts {
            get { return this.partNodes.Roots.Select(w => w.Part); }
        }

        /// <summary>
        /// Gets all <see cref="ReportPart"/>s that are parents of at least one other report part.
        /// </summary>
        public IEnumerable<ReportPart> HierarchyParentParts {
            get { return partNodes.Parents.Select(w => w.Part); }
        }

        /// <summary>
        /// Creates and adds a group to the sheet.
        /// </summary>
        internal ReportGroup AddGroup(GroupEntity primaryIdentity, IEnumerable<ReportElementIdentity> elements) {
            return this.AddGroup(primaryIdentity, elements, null);
        }

        /// <summary>
        /// Creates and adds a group to the sheet.
        /// </summary>
        internal ReportGroup AddGroup(GroupEntity primaryIdentity, IEnumerable<ReportElementIdentity> enabledElements, IEnumerable<ReportElementIdentity> disabledElements) {
            if (primaryIdentity == null) {
                throw new ArgumentNullException("primaryIdentity");
            }

            if (enabledElements.IsNullOrEmpty()) {
                throw new ArgumentException("Value can't be null or empty.", "enabledElements");
            }

            // The group is added and subscribed before its elements are set, so that parts joining
            // during UpdateGroup raise PartAdded and get recorded in locationToGroup.
            var group = new ReportGroup(primaryIdentity);
            this.reportGroups.Add(group);
            group.PartAdded += this.GroupPartAdded;
            group.PartRemoved += this.GroupPartRemoved;
            UpdateGroup(group.Id, enabledElements, disabledElements);
            return group;
        }

        /// <summary>
        /// Gets a group with the specified identity.
        /// </summary>
        public ReportGroup GetGroup(Guid identity) {
            return this.reportGroups.Get(identity);
        }

        public ReportGroup GetGroup(Location location) {
            ReportGroup result;
            locationToGroup.TryGetValue(location, out result);
            return result;
        }

        /// <summary>
        /// Removes the part at the specified location from sheet
        /// </summary>
        /// <param name="location">The location to remove the part from.</param>
        public override bool RemovePart(Location location) {
            return this.RemovePart(location, true);
        }

        /// <summary>
        /// Removes the part at the specified location from document.
        /// </summary>
        /// <param name="location">The location to remove the DataValue from.</param>
        /// <param name="removeFromGroup">When this flag is false it will left group unmodified.</param>
        public bool RemovePart(Location location, bool removeFromGroup) {
            var part = this.GetPart(location);
            if (part == null) {
                return false;
            }

            // We need hierarchy root part if we will remove it to update the expansion options correctly.
            var rootOfPartInHierarchy = this.GetRoot(part.Location);

            var removedFromSheet = base.RemovePart(location);
            if (removedFromSheet) {

                // The whole tree under the old root is cut back to a bare root node with default
                // options. When the removed part was the root itself, RemoveHierarchy gets a part
                // no longer on the sheet, but it still matches its node by part Id.
                this.RemoveHierarchy(rootOfPartInHierarchy);

                if (removeFromGroup) {
                    var group = this.GetGroup(location);
                    if (group != null) {
                        // The result then reports the group removal, not the sheet removal. It can
                        // be false even though the part left the sheet.
                        return group.RemovePart(location);
                    }
                }

                return true;
            }

            return removedFromSheet;
        }

        /// <summary>
        /// Creates a part hierarchy. It's expected that each part can be only part of one hierarchy.
        /// </summary>
        /// <param name="partLocation">The part that should be expanded if this hierarchy is picked.</param>
        /// <param name="parentEntities">Entities that are parents in this relationship.</param>
        /// <param name="childPartLocations">Parts whose rows/columns act as children to this part in the hierarchy.</param>
        /// <param name="options">Expansion options that should be used when this node is picked.</param>
        public void CreateHierarchy(Location partLocation, IEnumerable<EntityIdentity> parentEntities, IEnumerable<Location> childPartLocations, HierarchyOptions options) {
            if (options == null) {
                throw new ArgumentNullException("options");
            }
            this.CreateHierarchyInternal(partLocation, parentEntities, childPartLocations, options);
        }

        /// <summary>
        /// Creates a part hierarchy. It's expected that each part can be only part of one hierarchy.
        /// </summary>
        /// <param name="partLocation">The part that should be expanded if this hierarchy is picked.</param>
        /// <param name="parentEntities">Entities that are parents in this relationship.</param>
        /// <param name="childPartLocations">Parts whose rows/columns act as children to this part in the hierarchy.</param>
        public void CreateHierarchy(Location partLocation, IEnumerable<EntityIdentity> parentEntities, IEnumerable<Location> childPartLocations) {
            this.CreateHierarchyInternal(partLocation, parentEntities, childPartLocations);
        }

        private void CreateHierarchyInternal(Location partLocation, IEnumerable<EntityIdentity> parentEntities, IEnumerable<Location> childPartLocations, HierarchyOptions options = null) {
            var part = this.GetPart(partLocation);
            if (part == null) {
                throw new ArgumentException("A part doesn't exist on the specified location", "partLocation");
            }

            if (parentEntities.IsNullOrEmpty()) {
                throw new ArgumentException("Value can't be null or empty.", "parentEntities");
            }

            if (childPartLocations == null) {
                throw new ArgumentNullException("childPartLocations");
            }

            // A root needs options because expansion settings are read from the root node, as in
            // GetRootHierarchyOptions. A part that is not yet in any hierarchy is not a root, so
            // this applies only to re-creating an existing root.
            if (options == null && IsRoot(partLocation)) {
                throw new ArgumentException("Value can't be null when creating a root hierarchy.", "options");
            }

            // Create a temporary list of child nodes from the childPartLocations.  Before adding to final list
            // check if the entire hierarchy node already exists in partNodes and add that instead of creating a new one.
            var childPartNodes = new List<ReportPartNode>();
            foreach (var childPartLocation in childPartLocations) {
                var childPart = this.GetPart(childPartLocation);
                if (childPart == null) {
                    throw new ArgumentException("A part wasn't found on the specified child part locations.", "childPartLocations");
                }

                var tempNode = new ReportPartNode(childPart);
                // Nodes compare only by part Id, so the temporary node finds the stored node for
                // the same part. Reusing that node keeps the subtree already attached below it.
                if (this.partNodes.TryGetItem(tempNode, out var existingNode)) {
                    // If a hierarchy node with the same location already exists use that because that may have children that we preserve.
                    childPartNodes.Add(existingNode);
                }
                else {
                    // Otherwise create a new node.
                    childPartNodes.Add(tempNode);
                }
            }

            // This runs after the loop so that an empty sequence is caught as well, since a null
            // sequence was rejected earlier.
            if (childPartNodes.Count == 0) {
                throw new ArgumentException("At least one child part should be specified.", "childPartLocations");
            }

            // The parent node is built fresh each time, so ParentEntities and options from this
            // call replace any earlier ones when Add meets an existing node with the same part.
            ReportPartNode parentPartNode = options == null ? new ReportPartNode(part, parentEntities) : new ReportPartNode(part, parentEntities, options);
            this.partNodes.Add(parentPartNode, childPartNodes);
        }

        /// <summary>
        /// Create the dynamic hierarchy root part without any children.  Expected that this method is done to all hierarchies first before option update.
        /// </summary>
        /// <param name="partLocation">Location of the dynamic root.</param>
        /// <param name="parentEntities">The parents of the other parts in hierarchy.</param>
        /// <param name="options">Expansion options for all levels.</param>
        public void CreateDynamicHierarchyRoot(Location partLocation, IEnumerable<EntityIdentity> parentEntities, HierarchyOptions options) {
            var part = this.GetPart(partLocation);
            if (part == null) {
                throw new ArgumentException("A part doesn't exist at the specified location.", "partLocation");
            }

            if (parentEntities == null) {
                throw new ArgumentNullException("parentEntities");
            }

            if (options == null) {
                throw new ArgumentNullException("options");
            }

            if (!options.IsDynamic) {
                throw new InvalidOperationException("A dynamic hierarchy root can only be created for options with IsDynamic set to true.");
            }

            var dynamicParentTempNode = new ReportPartNode(part, parentEntities, options);
            // The node is replaced rather than added when the part is already present, so that its
            // position and children in the set are kept while the dynamic options are applied.
            if (this.partNodes.TryGetItem(new ReportPartNode(part), out var existingItem)) {
                // If a hierarchy node with this exact location already exists use that node but update its options.
                this.partNodes.Replace(existingItem, dynamicParentTempNode);
            }
            else {
                // If the node is new just add it.
                this.partNodes.Add(dynamicParentTempNode);
            }
        }

        /// <summary>
        /// Updates a <see cref="HierarchyOptions"/> for a specified part in the hierarchy.
        /// </summary>
        /// <param name="partLocation">The location of the part whose hierarchy options need to be updated.</param>
        /// <param name="options">The new hierarchy options to apply.</param>
        /// <returns>"False" if the location was not found in the hierarchy; otherwise "true".</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="partLocation"/> is null.</exception>
        public bool UpdateHierarchyOptions(Location partLocation, HierarchyOptions options) {
            if (partLocation == null) {
                throw new ArgumentNullException("partLocation");
            }

            var part = this.GetPart(partLocation);
            if (part == null) {
                return false;
            }

            // The lookup is by part Id only. Any node for the part matches, whether it is a root,
            // an inner node or a leaf.
            if (this.partNodes.TryGetItem(new ReportPartNode(part), out var existingPartNode)) {
                this.UpdateHierarchyOptions(existingPartNode, options);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates a <see cref="HierarchyOptions"/> for a specified part in the hierarchy.
        /// While the hierarchy part itself is immutable we want to change its expansion settings.
        /// </summary>
        /// <param name="existingPartNode">The existing part node whose hierarchy options need to be updated.</param>
        /// <param name="options">The new hierarchy options to apply.</param>
        private ReportPartNode UpdateHierarchyOptions(ReportPartNode existingPartNode, HierarchyOptions options) {
            // Nodes cannot be changed in place, so a new node with the same part and parent
            // entities but new options takes the old one's place in the set.
            ReportPartNode newPartNode = new ReportPartNode(existingPartNode.Part, existingPartNode.ParentEntities, options);
            this.partNodes.Replace(existingPartNode, newPartNode);
            return newPartNode;
        }

        /// <summary>
        /// Removes the part hierarchy associated with the specified location.
        /// </summary>
        /// <param name="partLocation">The location of the part for which to remove the hierarchy.</param>
        public bool RemoveHierarchy(Location partLocation) {
            return this.RemoveHierarchy(this.GetPart(partLocation));
        }

        /// <summary>
        /// Gets the parts directly references by the part at specified location.
        /// </summary>
        public IEnumerable<ReportPart> GetChildParts(Location partLocation) {
            var part = this.GetPart(partLocation);

            if (part != null) {
                return this.partNodes.GetChildren(new ReportPartNode(part)).Select(w => w.Part);
            }

            return Enumerable.Empty<ReportPart>();
        }

        /// <summary>
        /// Gets the number of parts directly referenced by the part at the specified location.
        /// </summary>
        public int GetChildPartsCount(Location partLocation) {
            var part = this.GetPart(partLocation);

            return part != null ? this.partNodes.GetChildrenCount(new ReportPartNode(part)) : 0;
        }

        /// <summary>
        /// Gets parts that are children of part at specified location.
        /// </summary>
        /// <remarks>
        /// For a part n these would be n.1, n.1.1, etc. If the specified part is not found an empty enumerable is returned.
        /// </remarks>
        public IEnumerable<ReportPart> GetDescendantParts(Location partLocation) {
            var part = this.GetPart(partLocation);
            if (part != null) {
                return this.partNodes.GetDescendants(new ReportPartNode(part)).Select(w => w.Part);
            }

            return Enumerable.Empty<ReportPart>();
        }

        /// <summary>
        /// Gets the numbers of parts that are descendants of part at specified location.
        /// </summary>
        /// <remarks>
        /// For a part n these would be n.1, n.1.1, etc. If the specified part is not found 0 is returned.
        /// </remarks>
        public int GetDescendantPartsCount(Location partLocation) {
            var part = this.GetPart(partLocation);

            return part != null ? this.partNodes.GetDescendantsCount(new ReportPartNode(part)) : 0;
        }

        /// <summary>
        /// Gets the part that is the parent of the part in the hierarchy structure at the specified location.
        /// </summary>
        /// <remarks>
        /// Returns null if one of the following is true:
        /// a.) The specified part doesn't exist.
        /// b.) The part hasn't been added to any hierarchy.
        /// c.) The part is the root of a hierarchy.
        /// </remarks>
        public ReportPart GetParent(Location partLocation) {
            var part = this.GetPart(partLocation);
            return this.GetParent(part);
        }

        /// <summary>
        /// Gets the part that is the parent of the specified part in the hierarchy structure.
        /// </summary>
        /// <remarks>
        /// Returns null if one of the following is true:
        /// a.) The specified part doesn't exist.
        /// b.) The part hasn't been added to any hierarchy.
        /// c.) The part is the root of a hierarchy.
        /// </remarks>
        public ReportPart GetParent(ReportPart part) {
            return part != null ? this.partNodes.GetParent(new ReportPartNode(part))?.Part : null;
        }

        /// <summary>
        /// Gets the part that is the root of the hierarchy structure at the specified part in the hierarchy at the specified location.
        /// </summary>
        /// <remarks>
        /// Returns null if one of the following is true:
        /// a.) The specified part doesn't exist in the sheet definition.
        /// b.) The part hasn't been added to any hierarchy.
        /// </remarks>
        public ReportPart GetRoot(Location partLocation) {
            var part = this.GetPart(partLocation);
            return part != null ? this.partNodes.GetRoot(new ReportPartNode(part))?.Part : null;
        }

        /// <summary>
        /// Gets the part that is the root of the hierarchy structure at the specified part in the hierarchy at the specified location.
        /// </summary>
        /// <remarks>
        /// Returns null if one of the following is true:
        /// a.) The specified part doesn't exist in the sheet definition.
        /// b.) The part hasn't been added to any hierarchy.
        /// </remarks>
        public HierarchyOptions GetRootHierarchyOptions(Location partLocation) {
            var part = this.GetPart(partLocation);
            if (part == null) return null;

            var hierarchyParentPart = this.partNodes.GetRoot(new ReportPartNode(part));
            return hierarchyParentPart?.HierarchyOptions;
        }

        /// <summary>
        /// Returns true if the part is root of any hierarchies, otherwise false.
        /// </summary>
        /// <param name="partLocation">Location on the sheet pointing to a part which will be evaluated.</param>
        public bool IsRoot(Location partLocation) {
            var part = this.GetPart(partLocation);
            return part != null && this.partNodes.IsRoot(new ReportPartNode(part));
        }

        /// <summary>
        /// Returns true if the part is root for any hierarchies.
        /// </summary>
        public bool IsRoot(ReportPart part) {
            return part != null && this.partNodes.IsRoot(new ReportPartNode(part));
        }

        /// <summary>
        /// Given a list of locations, return the distinct set of root parts corresponding to hierarchies encompassing these locations.
        /// </summary>
        /// <param name="locations">Part locations for which to retrieve the root part of the corresponding hierarchy.</param>
        public IEnumerable<ReportPart> GetRoots(IEnumerable<Location> locations) {
            // This throws on a null or empty sequence. Because the method is an iterator, the
            // check runs only when enumeration starts, not at the call.
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");
            var roots = new HashSet<ReportPart>();
            foreach (var location in locations) {
                var root = this.GetRoot(location);

                // A location that is not in any hierarchy gives a null root. The HashSet lets that
                // null through once, so callers can get a single null item.
                if (roots.Add(root)) {
                    yield return root;
                }
            }
        }

        /// <summary>
        /// Returns true if the part has children, otherwise false.
        /// </summary>
        public bool HasChildParts(Location partLocation) {
            var part = this.GetPart(partLocation);
            return part != null && this.partNodes.HasChildren(new ReportPartNode(part));
        }

        /// <summary>
        /// Returns true if this part has a parent, otherwise false.
        /// </summary>
        public bool HasParentPart(Location partLocation) {
            return this.HasParentPart(this.GetPart(partLocation));
        }

        /// <summary>
        /// Returns true if this part has a parent, otherwise false.
        /// </summary>
        public bool HasParentPart(ReportPart part) {
            return part != null && this.partNodes.HasParent(new ReportPartNode(part));
        }

        /// <summary>
        /// Returns true if the part is part of any hierarchy structures, otherwise false.
        /// </summary>
        /// <param name="partLocation">Location on the sheet pointing to a part which will be evaluated.</param>
        public bool IsPartInHierarchy(Location partLocation) {
            var part = this.GetPart(partLocation);
            return this.IsPartInHierarchy(part);
        }

        /// <summary>
        /// Returns true if the part is part of any hierarchy structures, otherwise false.
        /// </summary>
        public bool IsPartInHierarchy(ReportPart part) {
            return part != null && this.partNodes.Contains(new ReportPartNode(part));
        }

        /// <summary>
        /// Gets the entities forming the link between the part at the specified part location and its parent part.
        /// </summary>
        public IEnumerable<EntityIdentity> GetParentEntities(Location partLocation) {
            var part = this.GetPart(partLocation);
            return part != null && this.partNodes.TryGetItem(new ReportPartNode(part), out var partNode)
                        ? partNode.ParentEntities
                        : Enumerable.Empty<EntityIdentity>();
        }

        /// <summary>
        /// Gets the <see cref="HierarchyOptions"/> that should be applied when expanding rows by the hierarchy associated with the part at specified location.
        /// </summary>
        public HierarchyOptions GetHierarchyOptions(Location partLocation) {
            var part = this.GetPart(partLocation);
            return part != null && this.partNodes.TryGetItem(new ReportPartNode(part), out var partNode)
                ? partNode.HierarchyOptions
                : null;
        }

        public bool IsDynamicHierarchyRoot(ReportPart part) {
            if (part != null
                && this.partNodes.TryGetItem(new ReportPartNode(part), out var partNode)) {
                return partNode.HierarchyOptions?.IsDynamic ?? false;
            }

            return false;
        }

        public ReportPartHierarchyInfo GetHierarchyInfo(ReportPart part)
        {
            if (part == null)
                return ReportPartHierarchyInfo.Default;

            if (this.partNodes.TryGetItem(new ReportPartNode(part), out var partNode))
            {
                bool isHierarchyRoot = (partNode.HierarchyOptions != null);
                // A node counts as a hierarchy child only if it has options, which marks it as a
                // root, and also has a parent. This flags a root nested inside another hierarchy.
                // Plain children without options report false.
                bool isHierarchyChild = isHierarchyRoot && this.HasParentPart(partNode.Part);
                return new ReportPartHierarchyInfo(true,
                                                   isHierarchyRoot,
                                                   partNode.HierarchyOptions?.IsDynamic ?? false,
                                                   this.partNodes.HasChildren(partNode),
                                                   isHierarchyChild);
            }

            return ReportPartHierarchyInfo.Default;
        }

        internal IEnumerable<ReportGroup> GetGroupsByEntity(GroupEntity primaryEntity) {
            return reportGroups.Where(g => g.ContainsPrimaryEntity(primaryEntity));
        }

        internal void RemoveGroup(Guid identity) {
            this.RemoveGroup(identity, false);
        }

        internal void RemoveGroup(Guid groupId, bool removeParts) {
            var group = this.GetGroup(groupId);
            if (group == null) {
                throw new InvalidOperationException("A group with the specified identity doesn't exist.");
            }

            // Map entries are removed before the optional part removal, so RemovePart does not
            // find the group through GetGroup(location) and remove the part from the group again.
            foreach (var part in group.Parts) {
                this.locationToGroup.Remove(part.Location);
                if (removeParts) {
                    this.RemovePart(part.Location);
                }
            }

            // Unsubscribing stops a removed group from changing this sheet's location map
            // afterwards.
            group.PartAdded -= this.GroupPartAdded;
            group.PartRemoved -= this.GroupPartRemoved;
            this.reportGroups.Remove(group);
        }

        public void UpdateGroup(Guid groupId, IEnumerable<ReportElementIdentity> enabledElements,
                                IEnumerable<ReportElementIdentity> disabledElements) {
            var group = this.GetGroup(groupId);
            if (group == null) {
                throw new InvalidOperationException("A group with the specified identity doesn't exist.");
            }

            group.SetEnabledElements(enabledElements);
            group.SetDisabledElements(disabledElements);
        }

        public void UpdateGroup(Guid groupId, IEnumerable<ReportElementIdentity> elements) {
            var group = this.GetGroup(groupId);
            if (group == null) {
                throw new InvalidOperationException("A group with the specified identity doesn't exist.");
            }

            group.UpdateElements(elements);
        }

        /// <summary>
        /// Adds a new part to the specified location.
        /// </summary>
        /// <remarks>
        /// If the location already holds a part that part will be overwritten with the new one.
        /// </remarks>
        /// <param name="location">The location to place the part at.</param>
        /// <param name="content">The data type of the DataValue at the specified location.</param>
        /// <returns>The newly created part.</returns>
        public ReportPart AddPart(Location location, IReportPartContent content) {
            var part = new ReportPart(location, content);
            this.AddOrUpdatePart(location, part);
            return part;
        }

        /// <summary>
        /// Adds a new part using the added location.
        /// </summary>
        /// <param name="part">Instance of the new part that should be added.</param>
        public new void AddPart(ReportPart part) {
            if (part == null) {
                throw new ArgumentNullException("part");
            }

            // Unlike AddPart(location, content), which uses AddOrUpdatePart, this goes through the
            // base AddPart. Its behaviour when the location is already taken depends on the base
            // class.
            base.AddPart(part.Location, part);
        }

        /// <summary>
        /// Gets a part at the specified location. If it doesn't exist it will add a new one 
        /// without any content.
        /// </summary>
        /// <param name="location">The location of the part.</param>
        public new ReportPart GetOrCreatePart(Location location) {
            if (location == null) {
                throw new ArgumentNullException("location");
            }

            var part = this.GetPart(location);
            if (part == null) {
                part = new ReportPart(location);
                this.AddOrUpdatePart(location, part);
            }
            return part;
        }

        /// <summary>
        /// Gets a part at the specified location. If it doesn't exist it will add a new one based on 
        /// the content information of the provided <see cref="ReportPartContent"/>.
        /// </summary>
        /// <param name="location">The location of the part.</param>
        /// <param name="reportPartContent">The content of the part.</param>
        public ReportPart GetOrCreatePart(Location location, IReportPartContent reportPartContent) {
            if (location == null) {
                throw new ArgumentNullException("location");
            }

            if (reportPartContent == null) {
                throw new ArgumentNullException("reportPartContent");
            }

            var part = this.GetPart(location);
            if (part == null) {
                part = new ReportPart(location, reportPartContent);
                this.AddOrUpdatePart(location, part);
            }
            return part;
        }

        /// <summary>
        /// Replaces the exiting <see cref="ReportPartContent"/> or if it doesn't exist it will create
        /// a new part with the content. 
        /// </summary>
        /// <param name="location">The location of the part whose content should be replaced.</param>
        /// <param name="reportPartContent">The new content.</param>
        public ReportPart UpdateOrCreatePart(Location location, IReportPartContent reportPartContent) {
            if (location == null) {
                throw new ArgumentNullException("location");
            }

            if (reportPartContent == null) {
                throw new ArgumentNullException("reportPartContent");
            }

            var part = this.GetPart(location);
            if (part == null) {
                part = new ReportPart(location, reportPartContent);
                this.AddOrUpdatePart(location, part);
            } else {
                // The existing part object is kept and only its content changes, so group
                // membership and hierarchy nodes that refer to it stay valid.
                part.Content = reportPartContent;
            }

            return part;
        }

        /// <summary>
        /// Returns true if the location exists
        /// </summary>
        /// <param name="location">The location to search for.</param>
        public bool ContainsLocation(Location location) {
            if (location == null) {
                throw new ArgumentNullException("location");
            }

            // This matches either a part's own cell or any cell that a part suppresses. It scans
            // every part, so it costs O(parts × suppressions).
            return this.GetParts().Any(x => x.Location.Equals(location) || x.Suppressions.SuppressionLocations.Any(l => l.Equals(location)));
        }

        /// <summary>
        /// Return a new instance of report definition.
        /// </summary>
        public override ISheetDefinition DeepClone() {
            var clone = new ReportSheetDefinition();
            foreach (var group in this.reportGroups) {
                var groupClone = group.DeepClone();
                clone.reportGroups.Add(groupClone);
                foreach (var groupPart in group.Parts) {
                    // Map entries are copied from the source group's parts before the parts are
                    // cloned, so the clone's map keys are the same locations but the groups point
                    // at groupClone. A later SyncGroups relinks the group to the cloned parts.
                    clone.locationToGroup.Add(groupPart.Location, groupClone);
                }
                groupClone.PartAdded += clone.GroupPartAdded;
                groupClone.PartRemoved += clone.GroupPartRemoved;
            }

            // Cloned parts are indexed by Id so that cloned hierarchy nodes can bind to the cloned
            // parts rather than to the originals.
            var clonedParts = new Dictionary<Guid, ReportPart>(this.PartCount);
            foreach (ReportPart part in this.GetParts()) {
                var partClone = part.DeepClone() as ReportPart;
                clone.AddPart(partClone);
                clonedParts.Add(partClone.Id, partClone);
            }

            // Nodes are re-added in depth-first order so that each parent exists before its
            // subtree is attached, the same order WriteXml uses.
            foreach (var(parentNode, childNodes) in this.GetPartNodesDepthFirst()) {
                var parentClone = parentNode.DeepClone(clonedParts);
                clone.partNodes.Add(parentClone, childNodes.Select(childNode => childNode.DeepClone(clonedParts)));
            }

            clone.Criteria = this.Criteria?.DeepClone() as ReportCriteria;
            clone.IsCriteriaEnabled = this.IsCriteriaEnabled;
            clone.LastRefreshTime = LastRefreshTime;
            clone.ShowContentIntersections = ShowContentIntersections;
            clone.HasChanges = HasChanges;

            return clone;
        }

        public override void ReadXml(XmlReader reader) {
            // The lookup is lazy so that it is built only when groups or hierarchy parts are
            // actually read, and only after base.ReadXml has loaded the parts. Building it here
            // eagerly would capture an empty part set.
            var partFunc = new Lazy<Dictionary<Guid, ReportPart>>(() => GetParts().ToDictionary(p => p.Id));

            if (reader == null) {
                throw new ArgumentNullException("reader");
            }

            // The base reader loads the parts first. Groups and hierarchy nodes written later in
            // the element refer to parts by Id, so the parts must already exist when those
            // sections are read.
            base.ReadXml(reader);

            // The reader sometimes reports EndElement which doesn't have an explicit XmlNodeType. Check 
            // against that. See https://docs.microsoft.com/en-us/dotnet/standard/data/xml/xmlnodetype-endelement-member
            // for additional discussion.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None) {
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName) {
                        case "criteria":
                            this.Criteria = new ReportCriteria();
                            this.Criteria.ReadXml(reader);
                            break;
                        case IsCriteriaEnabledElementName:
                            this.IsCriteriaEnabled = reader.GetElementValue<bool>();
                            break;
                        case LastRefreshTimeElementName:
                            // The time is stored in UTC and converted back to local time on load,
                            // which mirrors the ToUniversalTime call in WriteXml. A value read on
                            // a machine in another time zone therefore shows that machine's local
                            // time.
                            this.LastRefreshTime = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                            break;
                        case ShowContentIntersectionsElementName:
                            this.ShowContentIntersections = reader.GetElementValue<bool>();
                            break;
                        case HasChangesElementName:
                            this.HasChanges = reader.GetElementValue<bool>();
                            break;
                        case "groups":
                            this.ReadGroups(reader, partFunc);
                            break;
                        case "hierarchyParts":
                            this.ReadHierarchyParts(reader, partFunc);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                } else {
                    reader.Skip();
                }

                // After a child element has been consumed, this returns the reader from any
                // attribute to its element node, so the loop condition tests a node rather than an
                // attribute.
                reader.MoveToElement();
            }

            // This consumes the closing tag of the sheet element, leaving the reader positioned
            // after this definition for the caller.
            reader.ReadEndElement();
        }

        public override void WriteXml(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }

            base.WriteXml(writer);


            writer.WriteElementString(HasChangesElementName, XmlConvert.ToString(HasChanges));

            writer.WriteElementString(IsCriteriaEnabledElementName, XmlConvert.ToString(IsCriteriaEnabled));

            if (Criteria != null) {
                writer.WriteStartElement("criteria");
                this.Criteria.WriteXml(writer);
                writer.WriteEndElement();
            }

            // The time is written as UTC so that the stored value does not depend on the time zone
            // of the machine that saved it.
            writer.WriteElementString(LastRefreshTimeElementName,
                XmlConvert.ToString(this.LastRefreshTime.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));
            writer.WriteElementString(ShowContentIntersectionsElementName, XmlConvert.ToString(this.ShowContentIntersections));

            if (this.reportGroups.Count > 0) {
                writer.WriteEnumerable(this.reportGroups, "groups", (w, g) => {
                    w.WriteStartElement("group");
                    g.WriteXml(w);
                    w.WriteEndElement();
                });
            }

            // This writes each parent node with its direct children, roots first and then
            // descendants that have children. Rebuilding with HierarchicalSet.Add in the same
            // order on load recreates the same trees.
            if (this.partNodes.Any()) {
                writer.WriteEnumerable(this.GetPartNodesDepthFirst(), "hierarchyParts",
                (w, p) => {
                    w.WriteStartElement("hierarchyPart");
                    p.Item1.WriteXml(w);
                    // The children collection is written through the outer writer rather than w.
                    // Both refer to the same XmlWriter here, so the output is the same.
                    writer.WriteEnumerable(p.Item2, "children", (wr, c) => c.WriteXml(wr));

                    w.WriteEndElement();
                });
            }
        }

        public void SyncGroups() {
            // The map is rebuilt from scratch, because SyncParts can swap group members for the
            // current part instances found by Id.
            this.locationToGroup.Clear();
            var partFunc = new Lazy<Dictionary<Guid, ReportPart>>(() => GetParts().ToDictionary(p => p.Id));
            foreach (var group in this.reportGroups) {
                group.SyncParts(partFunc.Value);
                foreach (var part in group.Parts) {
                    this.locationToGroup.Add(part.Location, group);
                }
            }
        }

        public bool HasHierarchiesOfType(ExpansionHierarchyType hierarchyType) {
            // Nodes without options, meaning non-root nodes, compare as null and match neither
            // type. Only roots are counted.
            return this.partNodes.Any(p => p.HierarchyOptions?.IsDynamic == (hierarchyType == ExpansionHierarchyType.Dynamic));
        }

        private void ReadGroups(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup) {
            // The collection is replaced, not merged, so a second "groups" element would drop the
            // groups from the first, while their locationToGroup entries would remain.
            this.reportGroups = new ReportGroupCollection(reader.GetCollection("group", r => {
                var group = new ReportGroup();
                group.ReadXml(r, GetPartFunc(partsLookup));
                foreach (var groupPart in group.Parts) {
                    // Add throws if two groups claim the same location, which keeps one group per
                    // location.
                    this.locationToGroup.Add(groupPart.Location, group);
                }
                group.PartAdded += this.GroupPartAdded;
                group.PartRemoved += this.GroupPartRemoved;
                return group;
            }));
        }

        private void ReadHierarchyParts(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup) {
            var result = reader.GetCollection("hierarchyPart",
                                            r => GetHierarchyPart(reader, partsLookup));
            foreach (var part in result) {
                var partNode = part.Item1;
                var children = part.Item2;
                // The order matters: a parent must be added before a later pair that lists it as a
                // child, so the depth-first write order keeps nested levels attached.
                this.partNodes.Add(partNode, children);
            }
        }

        private void GroupPartRemoved(object sender, GroupPartEventArgs e) {
            this.locationToGroup.Remove(e.Part.Location);
        }

        private void GroupPartAdded(object sender, GroupPartEventArgs e) {
            // The sender is cast to ReportGroup. A sender of any other type stores null for the
            // location.
            this.locationToGroup[e.Part.Location] = sender as ReportGroup;
        }

        /// <summary>
        /// This yields (parent, children) pairs in depth-first order: each root once, even with no
        /// children, so that childless dynamic roots are kept. After that it yields only
        /// descendants that have children. Leaf nodes appear only inside their parent's children
        /// list.
        /// </summary>
        private IEnumerable<(ReportPartNode, IEnumerable<ReportPartNode>)> GetPartNodesDepthFirst() {
            foreach (var root in partNodes.Roots) {
                // Roots may be lookup keys, so the stored node is fetched to get its real
                // HierarchyOptions and ParentEntities.
                if (partNodes.TryGetItem(root, out var rootParent)) {
                    yield return (rootParent, partNodes.GetChildren(rootParent));

                    foreach (var node in partNodes.GetDescendants(rootParent)) {
                        if (partNodes.TryGetItem(node, out var parent)) {
                            var children = partNodes.GetChildren(parent);
                            if (children.Any()) {
                                yield return (parent, children);
                            }
                        }
                    }
                }
            }
        }

        private static Func<Guid, ReportPart> GetPartFunc(Lazy<Dictionary<Guid, ReportPart>> partsLookup) {
            return id => {
                // An unknown Id returns null instead of throwing, so group and node readers
                // receive null for parts missing from the sheet.
                partsLookup.Value.TryGetValue(id, out var partAtGroupLocation);
                return partAtGroupLocation;
            };
        }

        /// <summary>
        /// Read part hierarchy including the entire tree that this part is child or parent inside of.
        /// </summary>
        private static (ReportPartNode, List<ReportPartNode>) GetHierarchyPart(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup) {
            var parent = new ReportPartNode();
            var children = new List<ReportPartNode>();

            reader.ReadStartElement();

            // This skips whitespace and comments so that the loop starts on the first child
            // element or on the end tag.
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None) {
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName) {
                        case "partNode":
                            parent = GetPartNode(reader, partsLookup);
                            break;
                        case "children":
                            var collection = reader.GetCollection("partNode",
                                                                      rdr => GetPartNode(rdr, partsLookup));
                            foreach (var child in collection) {
                                children.Add(child);
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                } else { reader.Skip(); }
            }

            reader.ReadEndElement();

            // The && binds tighter than ||. The part is rejected when the parent is null, or when
            // it is not dynamic and has no children. A dynamic root with an empty children list is
            // valid.
            if (parent == null || parent.HierarchyOptions?.IsDynamic != true && children.IsNullOrEmpty()) {
                throw new InvalidOperationException("Invalid hierarchy part with no parent or empty children.");
            }

            return (parent, children);
        }

        private static ReportPartNode GetPartNode(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup) {
            var node = new ReportPartNode();
            node.ReadXml(reader, GetPartFunc(partsLookup));
            return node;
        }

        private bool RemoveHierarchy(ReportPart part) {
            if (part == null) {
                return false;
            }

            var tempParentNode = new ReportPartNode(part);
            if (!this.partNodes.TryGetItem(tempParentNode, out var existingParentNode)) {
                return false;
            }

            // Remove all descendant that may have existed from a different hierarchy.
            this.partNodes.RemoveDescendants(tempParentNode);

            // Now that expansion options could have changed for the parent node we need to replace it.
            this.partNodes.Replace(existingParentNode, tempParentNode);

            return true;
        }

    }
}
