namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.ViewModels;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Represents a report element management interface over the whole element tree of a data session.
    /// </summary>
    public class ElementsTreeManager : TreeManager<ITreeItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsTreeManager"/> class.
        /// </summary>
        /// <param name="dataSession">The relevant data session.</param>
        public ElementsTreeManager(DataSession dataSession)
            : base(dataSession)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsTreeManager"/> class.
        /// </summary>
        /// <param name="selectedIdentities">The identities selected when the tree is first shown.</param>
        /// <param name="dataSession">The relevant data session.</param>
        public ElementsTreeManager(IEnumerable<ReportElementIdentity> selectedIdentities, DataSession dataSession)
            : base(selectedIdentities, dataSession)
        {
        }

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition => null;

        /// <inheritdoc />
        protected override TreeResultInfo<ITreeItem> GetTreeInternal(ElementTreeHelperOptions elementTreeHelperOptions, ElementTreeBuildInfo treeBuildInfo)
        {
            // The tree is built of identity tree items, the items the find, replace and selection
            // commands read their element identities from.
            var options = new Clients.ElementTreeHelperOptions
            {
                TreeOptions = elementTreeHelperOptions.TreeOptions,
                SelectionType = elementTreeHelperOptions.SelectionType,
                ExpandRootNodes = elementTreeHelperOptions.ExpandRootNodes,
                PopulateDuplicateItems = elementTreeHelperOptions.PopulateDuplicateItems
            };
            options.AddSelectedIdentities(elementTreeHelperOptions.SelectedIdentities);
            options.AddExcludedTypeIdentities(elementTreeHelperOptions.ExcludedTypeIdentities);
            options.AddExpandedNodeIdentities(elementTreeHelperOptions.ExpandedNodeIdentities);

            return new TreeResultInfo<ITreeItem>(Clients.ElementTreeHelper.CreateTree(treeBuildInfo, options));
        }

        /// <inheritdoc />
        protected override IEnumerable<EntityIdentity> GetIdentities(IEnumerable<ITreeItem> treeItems)
        {
            return treeItems.OfType<IdentityTreeItem>().Select(i => i.Value).OfType<EntityIdentity>();
        }

        /// <inheritdoc />
        protected override ReportElementIdentity GetElementIdentity(ITreeItem treeItem)
        {
            return (treeItem as IdentityTreeItem)?.Value as ReportElementIdentity;
        }
    }
}
