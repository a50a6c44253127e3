namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// None is the default value, meaning no expansion.
    /// </summary>
    public enum HierarchyType
    {
        None,
        ExpandToLevel,
        ExpandToLeafLevel,
        ExpandAll,
        Descendants,
        DescendantGenerations,
        DescendantLeaf,
        Relative,
        LevelBased,
        Hierarchy,
        FullDrill,
        Tree,
        ChildrenOffset,
        AllGenerations,
        SiblingsOfAncestors,
        SelfAndSiblingsOfAncestors
    }
}
