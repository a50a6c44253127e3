namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.DataAccess;

    /// <summary>
    /// Provides support for the level hierarchy required by planning data sources.
    /// </summary>
    public class LevelProvider : PlanningElementProvider
    {
        private Dictionary<string, IReportElement<EntityIdentity>> elementLookup;
        private Dictionary<string, IReportElement<EntityIdentity>> eliminationElementLookup;
        
        private int topLevelHierarchyCount;

        /// <summary>
        /// Initializes a new instance of the LevelProvider class.
        /// </summary>
        /// <param name="provider">The associated data provider.</param>
        /// <param name="elementFactory">An element factory which encapsulates the element naming scheme of choice.</param>
        public LevelProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory)
            : this(provider, elementFactory, Int32.MaxValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LevelProvider class with a specific navigation sort order.
        /// </summary>
        /// <param name="provider">The associated data provider.</param>
        /// <param name="elementFactory">An element factory which encapsulates the element naming scheme of choice.</param>
        /// <param name="sortOrder">The value to return for the navigation node sort order.</param>
        public LevelProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder)
            : this(provider, elementFactory, Strings.LevelsGroupName, sortOrder)
        {
        }

        /// <summary>
        /// Initializes a new instance of the LevelProvider class with a specific root element name
        /// and navigation sort order.
        /// </summary>
        /// <param name="provider">The associated data provider.</param>
        /// <param name="elementFactory">An element factory which encapsulates the element naming scheme of choice.</param>
        /// <param name="rootElementName">The name of the root element.</param>
        /// <param name="sortOrder">The value to return for the navigation node sort order.</param>
        public LevelProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string rootElementName, int sortOrder)
            : base(provider, elementFactory, rootElementName, sortOrder)
        {
        }

        /// <inheritdoc/>
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            LevelResponse levelResponse = await PlanningDataProvider.SubmitAsync(
                new LevelRequest()
                {
                    Include = new LevelInclude()
                    {
                        /* The API provides additional attribute properties along with the data values
                         * for each level element. Since we are not using any of these values the inclusion
                         * of this information would impose an unnecessary performance cost. As such we specify
                         * that we do not wish to include any attribute information in the response.
                         */
                        IncludeAttributes = false,
                        Uncategorized = true,
                        IsInternalCallForDisplayName = true
                    }
                },
                cancellationToken).ConfigureAwait(false);

            // A null response yields no tree instead of an error.
            if (levelResponse == null)
            {
                return null;
            }

            // Service messages are handled before the output is read, so errors they report come
            // first.
            this.ProcessMessages(levelResponse);

            Collection<Level> levels = levelResponse.Output.Levels;
            // An empty list means the user cannot read any levels.
            if (levels.Count == 0)
            {
                // The user does not have permissions to read any levels this response will
                // have no levels.
                throw new PlanningDataSourceException(Strings.ErrorUserHasNoLevelAccess);
            }

            var levelsRoot = new ReportElementTypeGroup(
                new PlanningElementTypeIdentity(EntityType.Level),
                RootElementName);
            var levelsRootNode = new ReportElementNode(levelsRoot);
            this.topLevelHierarchyCount = 0;

            foreach (Level level in levels)
            {
                if (level.IsTopLevelHierarchy)
                {
                    // The lookups persist across calls on this instance, so elements created by an
                    // earlier tree build are reused by later ones.
                    if (this.elementLookup == null)
                    {
                        // we do not always need to store element references; only store references if
                        // any top-level hierarchy is encountered.
                        this.elementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();
                    }

                    // The elimination lookup exists only when reuse is active and eliminations are
                    // enabled, matching when ProcessLevel reads it.
                    if (levelResponse.Output.LevelsContainer.HasEliminations && this.eliminationElementLookup == null)
                    {
                        // same here; only store references to elimination nodes if we have any
                        // top-level hierarchy and eliminations are specified.
                        this.eliminationElementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();                            
                    }

                    // The count is reset at the start of each tree build, so it covers only this
                    // call.
                    this.topLevelHierarchyCount++;
                }

                this.ProcessLevel(
                    levelsRootNode,
                    levelsRootNode,
                    level,
                    levelResponse.Output.LevelsContainer.HasEliminations,
                    level.IsTopLevelHierarchy);
            }

            // The flag tells consumers that more than one top-level hierarchy was found.
            levelsRootNode.HasMultipleTopLevelHierarchies = this.topLevelHierarchyCount > 1;

            // Levels can be present yet produce no nodes under the root, which is treated the same
            // as having no level access.
            if (!levelsRootNode.HasChildren)
            {
                throw new PlanningDataSourceException(Strings.ErrorUserHasNoLevelAccess);
            }

            return levelsRootNode;
        }

        /// <summary>
        /// Recursively adds a level and its descendants under parentNode. reuseElements is only
        /// true inside a top-level hierarchy, which is what ensures elementLookup exists before it
        /// is read.
        /// </summary>
        private void ProcessLevel(ReportElementNode levelsRoot, ReportElementNode parentNode, Level level, bool createEliminationNodes, bool reuseElements)
        {
            IReportElement<EntityIdentity> nodeElement;
            // With reuseElements set, a level whose Id was already seen in any top-level hierarchy
            // gets the same element instance, so one level shared by several hierarchies maps to a
            // single element. Without it a new element is created on every visit.
            if (!reuseElements || !this.elementLookup.TryGetValue(level.Id, out nodeElement))
            {
                // Uncategorized levels are created from the absolute value of their numeric Id, so
                // an Id of "-12" produces the key "12".
                nodeElement = level.IsUncategorized
                                  ? ElementFactory.CreateLevel(
                                      Math.Abs(level.Id.ParseAsInt()).ToString(CultureInfo.InvariantCulture),
                                      level.Name,
                                      level.DisplayName,
                                      level.Code,
                                      level.Currency,
                                      isUncategorized:level.IsUncategorized)
                                  : ElementFactory.CreateLevel(level);

                // Only levels placed directly under the root that are not top-level hierarchies
                // are marked default; this is set once, when the element is created.
                if (parentNode == levelsRoot && !level.IsTopLevelHierarchy)
                {
                    ((LevelElement)nodeElement).IsDefault = true;
                }

                if (reuseElements)
                {
                    this.elementLookup.Add(level.Id, nodeElement);
                }
            }

            // For a top-level hierarchy the default flag always comes from the level itself,
            // overriding whatever an earlier visit or a reused element carried.
            if (level.IsTopLevelHierarchy)
            {
                ((LevelElement)nodeElement).IsDefault = level.IsDefault;
            }

            ReportElementNode nodeParentNode = AppendChild(parentNode, nodeElement);

            // Children are attached under the node just appended, or under the given parent when
            // AppendChild returns null, so a level that yields no node still has its children kept
            // in the tree.
            AddChildLevels(levelsRoot, nodeParentNode ?? parentNode, level, createEliminationNodes, reuseElements: reuseElements);

            if (createEliminationNodes && level.HasElimination)
            {
                IReportElement<EntityIdentity> eliminationLevelElement;
                // Elimination elements are reused by level Id in their own lookup, separate from
                // the level lookup, because both kinds share the same Id.
                if (!reuseElements || !this.eliminationElementLookup.TryGetValue(level.Id, out eliminationLevelElement))
                {
                    eliminationLevelElement = ElementFactory.CreateLevel(
                        level.Id,
                        string.Format(CultureInfo.InvariantCulture, Strings.EliminationElementNameFormat, level.Name),
                        string.Format(CultureInfo.InvariantCulture, Strings.EliminationElementNameFormat, level.DisplayName ?? level.Name),
                        level.Code,
                        level.Currency,
                        rollupMode: ReportElementRollupMode.Additive);

                    if (reuseElements)
                    {
                        this.eliminationElementLookup.Add(level.Id, eliminationLevelElement);
                    }
                }

                // The elimination node goes under this level's own node, after its child levels,
                // so it sits beside them as a sibling.
                AppendChild(nodeParentNode, eliminationLevelElement);
            }
        }

        private void AddChildLevels(ReportElementNode levelsRoot, ReportElementNode parentNode, Level parentLevel, bool createEliminationNodes, bool reuseElements)
        {
            foreach (Level child in parentLevel.Levels)
            {
                this.ProcessLevel(levelsRoot, parentNode, child, createEliminationNodes, reuseElements: reuseElements);
            }
        }
    }
}
