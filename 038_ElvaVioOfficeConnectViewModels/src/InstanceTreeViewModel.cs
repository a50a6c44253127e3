/*
 * Turns a set of instances into a TreeItem hierarchy and exposes the chosen instance for binding.
 * InstanceTreeProvider plugs into the inherited InstanceTreeBuilder: it creates one TreeItem per
 * instance, indexes it by instance Id and remembers the item equal to the current instance.
 * InstanceTreeViewModel builds the tree once in its constructor and starts with that remembered
 * item selected. Each later selection change raises PropertyChanged and then fires
 * SelectedInstanceChanged to every handler asynchronously. A handler may cancel through the args,
 * after which the previous instance's item is reselected by Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    internal sealed class InstanceTreeProvider<T> : InstanceTreeBuilder<T, TreeItem> where T : Instance<T>
    {
        private readonly string connectionName;
        /// <summary>
        /// Filled by CreateTreeItem; Dictionary.Add throws ArgumentException on a repeated Id, so
        /// each instance Id may be built only once per provider.
        /// </summary>
        private readonly Dictionary<Identity, TreeItem> itemsLookup = new Dictionary<Identity, TreeItem>();

        /// <summary>
        /// Stays null if no built instance equalled the current instance.
        /// </summary>
        public TreeItem SelectedItem { get; private set; }

        public InstanceTreeProvider(string connectionName)
        {
            this.connectionName = connectionName;
        }

        /// <summary>
        /// An Id that was never built gives null rather than an exception; a null Id is rejected.
        /// </summary>
        public TreeItem GetTreeItem(Identity instanceIdentity)
        {
            Throw.IfNull(instanceIdentity, nameof(instanceIdentity));

            TreeItem result;
            return this.itemsLookup.TryGetValue(instanceIdentity, out result) ? result : null;
        }

        protected override void AddChild(TreeItem item, TreeItem child)
        {
            item.Children.Add(child);
        }

        protected override TreeItem CreateTreeItem(Instance<T> instance, Instance<T> currentInstance, int id, TreeItem parent)
        {
            // Without a connection name the label is the bare instance name; otherwise both names
            // are formatted through CommonStrings.InstancesDropDownFormat with the invariant
            // culture.
            string displayName = string.IsNullOrEmpty(this.connectionName) ? instance.Name : string.Format(CultureInfo.InvariantCulture, CommonStrings.InstancesDropDownFormat, this.connectionName, instance.Name);
            TreeItem newTreeItem = parent != null ? new TreeItem(displayName, instance, parent) : new TreeItem(displayName, instance);

            this.itemsLookup.Add(instance.Id, newTreeItem);
            if (instance == currentInstance)
            {
                this.SelectedItem = newTreeItem;
            }

            return newTreeItem;
        }
    }

    public class InstanceTreeViewModel<T>  : INotifyPropertyChanged where T : Instance<T>
    {
        private readonly InstanceTreeProvider<T> instanceTreeProvider;
        private bool isEnabled = true;
        /// <summary>
        /// Backing field for SelectedItem; the constructor and SetSelectedItem write it directly,
        /// so neither raises change events.
        /// </summary>
        private TreeItem selectedInstance;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<InstanceChangedEventArgs<T>> SelectedInstanceChanged;

        public ObservableCollection<TreeItem> Instances { get; }

        public TreeItem SelectedItem
        {
            get
            {
                return this.selectedInstance;
            }

            set
            {
                // The old instance is read before the field changes so the args carry both sides;
                // assigning the same item again raises nothing.
                if (this.selectedInstance != value)
                {
                    T oldInstance = this.SelectedInstance;
                    this.selectedInstance = value;
                    this.OnPropertyChanged(nameof(this.SelectedItem));
                    this.OnInstanceChanged(oldInstance, this.SelectedInstance);
                }
            }
        }

        /// <summary>
        /// The instance that the selected item stands for, or null when nothing is selected.
        /// </summary>
        public T SelectedInstance => this.selectedInstance?.Value as T;

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.OnPropertyChanged(nameof(this.IsEnabled));
                }
            }
        }

        /// <summary>
        /// connectionName only affects display labels. The initial selection goes straight into the
        /// field, so no events fire during construction.
        /// </summary>
        public InstanceTreeViewModel(IEnumerable<Instance<T>> instances, Instance<T> currentInstance, string connectionName = null)
        {
            Throw.IfNull(instances, nameof(instances));

            this.instanceTreeProvider = new InstanceTreeProvider<T>(connectionName);
            this.Instances = new ObservableCollection<TreeItem>(this.instanceTreeProvider.GetInstancesTree(instances, currentInstance));
            this.selectedInstance = this.instanceTreeProvider.SelectedItem;
        }

        /// <summary>
        /// An unknown Id leaves the selection as it was; a known one replaces only the field,
        /// raising neither PropertyChanged nor SelectedInstanceChanged.
        /// </summary>
        public void SetSelectedItem(Identity instanceIdentity)
        {
            TreeItem selectedItem = this.instanceTreeProvider.GetTreeItem(instanceIdentity);
            if (selectedItem != null)
            {
                this.selectedInstance = selectedItem;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [SuppressMessage(
            "Microsoft.Usage", "CA2245:AsynchronousCallMissingEndInvoke",
            Justification = "EndInvoke is not necessary for fire and forget notifyInvoke callback",
            Target = "ElvaVio.OfficeConnect.ViewModels.InstanceTreeViewModel`1.OnInstanceChanged(T,T):")]
        private void OnInstanceChanged(T oldInstance, T newInstance)
        {
            if (this.SelectedInstanceChanged == null)
            {
                return;
            }

            // One args object is shared by all handlers and also passed as the async state, so a
            // cancellation set by any handler can be seen in every completion callback.
            var result = new InstanceChangedEventArgs<T>(oldInstance, newInstance);

            // ReSharper disable once AccessToModifiedClosure
            foreach (var notifyInvoke in this.SelectedInstanceChanged.GetInvocationList().Cast<EventHandler<InstanceChangedEventArgs<T>>>())
            {
                // BeginInvoke runs each handler on a thread-pool thread, so handlers run
                // concurrently with the caller and with each other, in no guaranteed order.
                notifyInvoke?.BeginInvoke(
                    this,
                    result,
                    delegate (IAsyncResult asyncResult)
                    {
                        try
                        {
                            // The cancellation check runs before EndInvoke, so a revert happens
                            // even when the handler threw; EndInvoke then rethrows that exception,
                            // which is logged unless critical.
                            this.OnInstanceChangedCompleted(asyncResult);
                            notifyInvoke?.EndInvoke(asyncResult);
                        }
                        catch (Exception e) when (!e.IsCriticalException())
                        {
                            Logger.LogException(e, "An unexpected error has happened on changing the instance.");
                        }
                    },
                    result);
            }
        }

        /// <summary>
        /// Reselects the old instance's item when the args were canceled; with no previous
        /// instance, such as a first selection made from null, nothing is reverted.
        /// </summary>
        private void OnInstanceChangedCompleted(IAsyncResult asyncResult)
        {
            var asyncState = asyncResult.AsyncState as InstanceChangedEventArgs<T>;
            if (asyncState != null && asyncState.IsCanceled && asyncState.OldInstance != null)
            {
                this.SetSelectedItem(asyncState.OldInstance.Id);
            }
        }
    }
}
