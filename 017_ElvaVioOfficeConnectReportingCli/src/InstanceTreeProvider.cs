/*
 * Builds the data instance tree for the client. It loads all data instances and the current one,
 * then lets the InstanceTreeBuilder base put the hierarchy together through the CreateTreeItem and
 * AddChild overrides. The tree is wrapped under the title of its data adapter. The result holds
 * one tree result, or none when no adapter id is found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A provider for the instance tree.
    /// </summary>
    public class InstanceTreeProvider : InstanceTreeBuilder<DataInstance, ITreeItem>, IInstanceTreeProvider
    {
        private readonly IInstanceProviderAsync instanceProvider;
        private readonly IDataInstanceClient currentInstanceClient;
        private readonly IDataAdapterDefinitionProvider dataAdapterDefinitionProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceTreeProvider"/> class.
        /// </summary>
        /// <param name="instanceProvider">Instance provider client.</param>
        /// <param name="currentInstanceClient">Current instance client.</param>
        /// <param name="dataAdapterDefinitionProvider">Data adapter definition provider.</param>
        public InstanceTreeProvider(
            IInstanceProviderAsync instanceProvider,
            IDataInstanceClient currentInstanceClient,
            IDataAdapterDefinitionProvider dataAdapterDefinitionProvider)
        {
            this.instanceProvider = Throw.IfNull(instanceProvider, nameof(instanceProvider));
            this.currentInstanceClient = Throw.IfNull(currentInstanceClient, nameof(currentInstanceClient));
            this.dataAdapterDefinitionProvider = Throw.IfNull(
                dataAdapterDefinitionProvider, nameof(dataAdapterDefinitionProvider));
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<InstanceTreeResult>> GetInstanceTrees()
        {
            var dataInstancesResult = await this.instanceProvider.GetInstancesAsync().ConfigureAwait(false);
            // The current instance is loaded so the builder can mark its matching item as
            // selected.
            var currentDataInstance = await this.currentInstanceClient.GetDataInstanceAsync().ConfigureAwait(false);

            // Only the first instance's adapter id is read; a null result, an empty instance list
            // or a null id on that first instance all lead to an empty sequence.
            var dataAdapterId = dataInstancesResult?.DataInstances?.FirstOrDefault()?.DataAdapterId;
            if (dataAdapterId == null)
            {
                return [];
            }

            var tree = GetInstancesTree(dataInstancesResult.DataInstances, currentDataInstance);
            // The title comes from the first instance's adapter and labels the whole tree.
            var adapterTitle = this.dataAdapterDefinitionProvider.GetAdapterTitle(dataAdapterId.Value);
            return [new InstanceTreeResult(adapterTitle, tree)];
        }

        /// <inheritdoc/>
        protected override ITreeItem CreateTreeItem(Instance<DataInstance> instance, Instance<DataInstance> currentInstance, int id, ITreeItem parent)
        {
            Throw.IfNull(instance, nameof(instance));

            var item = parent != null
                    ? new IdentityTreeItem(instance.Name, id, parent, instance.Id)
                    : new IdentityTreeItem(instance.Name, id, instance.Id);
            // Every instance item is made selectable, unlike IdentityTreeItem's own rule, which
            // selects only report element identities.
            item.Selectable = true;

            // Compared with the == operator, so the item is marked only when that comparison on
            // Instance<DataInstance> reports a match with the current instance.
            if (instance == currentInstance)
            {
                item.Selected = true;
            }

            return item;
        }

        /// <inheritdoc/>
        protected override void AddChild(ITreeItem item, ITreeItem child)
        {
            Throw.IfNull(item, nameof(item));
            // Children are attached through the parent's Children collection, and a null parent
            // throws instead of being skipped.
            item.Children.Add(child);
        }
    }
}
