/*
 * Ways to expand a hierarchy. Most names are aliases of ExpandToLevel, ExpandToLeafLevel or
 * ExpandAll, so they compare equal.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum HierarchyType
    {
        None,
        ExpandToLevel,
        ExpandToLeafLevel,
        ExpandAll,
        Descendants = ExpandAll,
        DescendantGenerations = ExpandToLevel,
        DescendantLeaf = ExpandToLeafLevel,
        Relative = ExpandToLevel,
        LevelBased = ExpandToLeafLevel,
        Hierarchy = 9,
        FullDrill,
        Tree,
        ChildrenOffset,
        AllGenerations = ExpandToLevel,
        /// <summary>
        /// Value 13 is skipped, so ChildrenOffset is 12 and this member is 14.
        /// </summary>
        SiblingsOfAncestors = 14,
        SelfAndSiblingsOfAncestors
    }
}
