using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Options to use when building a tree
    /// </summary>
    public class ElementTreeHelperOptions
    {
        /// <summary>
        /// A collection of all the identities for items that should be marked as selected when building a tree
        /// </summary>
        public HashSet<Identity> SelectedIdentities { get; } = [];

        /// <summary>
        /// A collection of all the identities that should be not be included when building a tree
        /// </summary>
        public HashSet<Identity> ExcludedTypeIdentities { get; } = [];

        /// <summary>
        /// A collection of all the identities that should be expanded when building a tree
        /// </summary>
        public HashSet<Identity> ExpandedNodeIdentities { get; } = [];

        /// <summary>
        /// Tells how to treat special element nodes (date part, time hierarchies, relative time) when building a tree.
        /// </summary>
        public ElementTreeContentOptions TreeOptions { get; set; }

        /// <summary>
        /// How to process element selection after creating a tree
        /// </summary>
        public ElementTreeSelectionType SelectionType { get; set; }
        
        /// <summary>
        /// Should root items be expanded when creating a tree
        /// </summary>
        public bool ExpandRootNodes { get; set; }

        /// <summary>
        /// Should items be populated more than one time?
        /// </summary>
        public bool PopulateDuplicateItems { get; set; } = false;

        /// <summary>
        /// Add list of identities
        /// </summary>
        /// <param name="identities">Identities to add</param>
        public void AddSelectedIdentities(IEnumerable<Identity> identities)
        {
            // These are sets, so adding the same identity twice has no effect.
            SelectedIdentities.UnionWith(identities);
        }

        /// <summary>
        /// Clear selected identities
        /// </summary>
        public void ClearSelectedIdentities()
        {
            SelectedIdentities.Clear();
        }
 
        /// <summary>
        /// Exclude list of identities
        /// </summary>
        /// <param name="typeIdentities">Identities to exclude</param>
        public void AddExcludedTypeIdentities(IEnumerable<Identity> typeIdentities)
        {
            // Exclusion is checked against node Ids while building, so any identity added here,
            // not only type identities, removes matching nodes.
            ExcludedTypeIdentities.UnionWith(typeIdentities);
        }
        
        /// <summary>
        /// Clear excluded identities
        /// </summary>
        public void ClearExcludedTypeIdentities()
        {
            ExcludedTypeIdentities.Clear();
        }

        /// <summary>
        /// Add list of identities that should be expanded when building a tree
        /// </summary>
        /// <param name="identities">Identities to add</param>
        public void AddExpandedNodeIdentities(IEnumerable<Identity> identities)
        {
            ExpandedNodeIdentities.UnionWith(identities);
        }
    }
}
