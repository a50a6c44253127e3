using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// One property of a data instance (for example a version or a currency) with the values the
    /// user can choose from; choosing a value sets it on the data instance.
    /// </summary>
    public class InstancePropertyItem : INotifyPropertyChanged
    {
        private readonly DataInstance dataInstance;
        private InstancePropertyValue selectedValue;
        private bool isEnabled = true;

        public InstancePropertyItem(InstanceProperty property, DataInstance dataInstance)
        {
            this.Property = property ?? throw new ArgumentNullException(nameof(property));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.Values = property.Values.ToList();

            // The value already set on the instance is shown; an instance without one shows the default value.
            InstancePropertyValueIdentity current = dataInstance.GetPropertyValue(property.Identity);
            this.selectedValue = this.Values.FirstOrDefault(v => v.Identity.Equals(current)) ?? this.Values.FirstOrDefault(v => v.IsDefault);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InstanceProperty Property { get; }

        public string Name => this.Property.Name;

        public IEnumerable<InstancePropertyValue> Values { get; }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged();
            }
        }

        public InstancePropertyValue SelectedValue
        {
            get => this.selectedValue;
            set
            {
                if (value == null || value.Equals(this.selectedValue))
                {
                    return;
                }

                this.selectedValue = value;
                this.dataInstance.SetPropertyValue(value.Identity);
                this.OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
