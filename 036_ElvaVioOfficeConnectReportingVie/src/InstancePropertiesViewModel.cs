using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The properties of the data instance shown above the task pane tabs. A change of a property
    /// value is set on the data instance and then raised as a change of this view model, which
    /// makes the task pane load the elements for the changed instance; nothing else raises a
    /// change of this view model.
    /// </summary>
    public class InstancePropertiesViewModel : INotifyPropertyChanged
    {
        private readonly DataInstanceResult instanceResult;
        private bool isPropertySelectionEnabled = true;

        public InstancePropertiesViewModel(DataInstanceResult instanceResult, DataInstance dataInstance)
        {
            this.instanceResult = instanceResult ?? throw new ArgumentNullException(nameof(instanceResult));
            this.UpdateInstance(dataInstance);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<InstancePropertyItem> Properties { get; } = new ObservableCollection<InstancePropertyItem>();

        public bool HasProperties => this.Properties.Count > 0;

        public bool IsPropertySelectionEnabled => this.isPropertySelectionEnabled;

        /// <summary>
        /// Shows the properties of the given instance, with the values set on it.
        /// </summary>
        public void UpdateInstance(DataInstance dataInstance)
        {
            this.RemoveItems();
            if (dataInstance != null)
            {
                foreach (InstanceProperty property in this.instanceResult.GetInstanceProperties(dataInstance.Id) ?? Enumerable.Empty<InstanceProperty>())
                {
                    var item = new InstancePropertyItem(property, dataInstance) { IsEnabled = this.IsPropertySelectionEnabled };
                    item.PropertyChanged += this.ItemPropertyChanged;
                    this.Properties.Add(item);
                }
            }
        }

        /// <summary>
        /// Allows or blocks changing the property values, for example while data is being retrieved.
        /// </summary>
        public void EnablePropertySelection(bool enable)
        {
            this.isPropertySelectionEnabled = enable;
            foreach (InstancePropertyItem item in this.Properties)
            {
                item.IsEnabled = enable;
            }
        }

        public void CleanUp()
        {
            this.RemoveItems();
        }

        private void RemoveItems()
        {
            foreach (InstancePropertyItem item in this.Properties)
            {
                item.PropertyChanged -= this.ItemPropertyChanged;
            }

            this.Properties.Clear();
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(InstancePropertyItem.SelectedValue), StringComparison.Ordinal))
            {
                this.OnPropertyChanged(nameof(this.Properties));
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
