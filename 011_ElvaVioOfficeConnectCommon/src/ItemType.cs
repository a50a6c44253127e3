namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// The OC tree item type.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// ItemType.None is the default for view items whose type is not set.
        /// </summary>
        None,
        Folder,
        GroupMember,
        HierarchyMember,
        Hierarchy
    }
}
