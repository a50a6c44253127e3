/*
 * Holds the settings read by the element tree builder: content flags, how selection is shown, root
 * expansion, and identity sets for selected, excluded and expanded nodes. The sets are created
 * with the object and cannot be replaced. They can only be changed, either through the Add and
 * Clear methods or directly.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ElementTreeHelperOptions
    {
        public void AddSelectedIdentities(IEnumerable<EntityIdentity> identities)
        {
            // UnionWith ignores identities already present, so repeated calls add no duplicates.
            this.SelectedIdentities.UnionWith(identities);
        }

        public void ClearSelectedIdentities()
        {
            this.SelectedIdentities.Clear();
        }

        public void AddExcludedTypeIdentities(IEnumerable<EntityIdentity> typeIdentities)
        {
            this.ExcludedTypeIdentities.UnionWith(typeIdentities);
        }

        public void ClearExcludedTypeIdentities()
        {
            this.ExcludedTypeIdentities.Clear();
        }

        public void AddExpandedNodeIdentities(IEnumerable<EntityIdentity> identities)
        {
            this.ExpandedNodeIdentities.UnionWith(identities);
        }

        /// <summary>
        /// Flags combine; the builder tests each one separately with HasFlag.
        /// </summary>
        public ElementTreeContentOptions TreeOptions
        {
            get;
            set;
        }

        public ElementTreeSelectionType SelectionType
        {
            get;
            set;
        }

        public bool ExpandRootNodes
        {
            get;
            set;
        }

        public bool PopulateDuplicateItems
        {
            get;
            set;
        }

        public HashSet<EntityIdentity> SelectedIdentities
        {
            get;
        } = new HashSet<EntityIdentity>();

        /// <summary>
        /// Matched only against type group identities, never against individual elements.
        /// </summary>
        public HashSet<EntityIdentity> ExcludedTypeIdentities
        {
            get;
        } = new HashSet<EntityIdentity>();

        public HashSet<EntityIdentity> ExpandedNodeIdentities
        {
            get;
        } = new HashSet<EntityIdentity>();
    }
}
