using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
    public abstract class InstanceTreeBuilder<TInstance, TTreeItem>
        where TInstance : Instance<TInstance>
        where TTreeItem : class
    {
        public IEnumerable<TTreeItem> GetInstancesTree(
            IEnumerable<Instance<TInstance>> instances, Instance<TInstance> currentInstance)
        {
            Throw.IfNull(instances, nameof(instances));

            var currentCount = 0;
            // Ids start at zero for each call, so they are unique only within one built tree.
            return GetInstancesTree(instances, currentInstance, ref currentCount, null);
        }

        /// <summary>
        /// Used for building a tree that requires an extra "depth level" on the UI
        /// </summary>
        protected abstract TTreeItem CreateTreeItem(Instance<TInstance> instance, Instance<TInstance> currentInstance, int id, TTreeItem parent);
        /// <summary>
        /// Used for building a tree that requires an extra "depth level" on the UI
        /// </summary>
        protected abstract void AddChild(TTreeItem item, TTreeItem child);

        // id is assigned on the counter basis, while building, so basically taken from instance list it does
        // depth first traversing
        private List<TTreeItem> GetInstancesTree(IEnumerable<Instance<TInstance>> instances,
            Instance<TInstance> currentInstance, ref int counter, TTreeItem parent)
        {
            var treeItems = new List<TTreeItem>();
            foreach (var instance in instances)
            {
                // The parent gets its id before its children, so ids follow pre-order: a root with
                // two children yields 0, 1, 2, and the next root continues at 3.
                var item = CreateTreeItem(instance, currentInstance, counter, parent);
                counter++;
                // The counter is passed by ref so ids keep rising across sibling subtrees instead
                // of restarting per level.
                foreach (var child in GetInstancesTree(instance.Children, currentInstance, ref counter, item))
                {
                    AddChild(item, child);
                }
                treeItems.Add(item);
            }

            return treeItems;
        }
    }
}
