/*
 * Bit flags naming which hierarchy members to leave out. They combine with bitwise OR, and None
 * (0) excludes nothing.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    [Flags]
    public enum HierarchyExcludeOptions
    {
        None = 0,
        IntermediateGenerations = 1,
        Uncategorized = 1 << 1,
        Elimination = 1 << 2,
        RootInjectedOnDescendants = 1 << 3,

        /// <summary>
        /// Another name of RootInjectedOnDescendants.
        /// </summary>
        ExcludeRootInjected = RootInjectedOnDescendants
    }
}
