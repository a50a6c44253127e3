using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The suppression properties of the selected rows, columns or cells. A null value means the
    /// property is not set at the selection (it is inherited).
    /// </summary>
    public class SelectionPropertiesViewModel : INotifyPropertyChanged
    {
        private readonly bool? initialSuppressRounding;
        private readonly bool? initialSuppressNull;
        private readonly bool? initialSuppressZero;
        private bool? suppressRounding;
        private bool? suppressNull;
        private bool? suppressZero;

        public SelectionPropertiesViewModel(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType)
        {
            this.initialSuppressRounding = this.suppressRounding = suppressRounding;
            this.initialSuppressNull = this.suppressNull = suppressNull;
            this.initialSuppressZero = this.suppressZero = suppressZero;
            this.LocationType = locationType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets the kind of location selected (row, column or cell).</summary>
        public LocationType LocationType { get; }

        public bool? SuppressRounding
        {
            get => this.suppressRounding;
            set => this.Set(ref this.suppressRounding, value);
        }

        public bool? SuppressNull
        {
            get => this.suppressNull;
            set => this.Set(ref this.suppressNull, value);
        }

        public bool? SuppressZero
        {
            get => this.suppressZero;
            set => this.Set(ref this.suppressZero, value);
        }

        /// <summary>Gets a value indicating whether any property differs from what the selection had.</summary>
        public bool HasChanges =>
            this.suppressRounding != this.initialSuppressRounding
            || this.suppressNull != this.initialSuppressNull
            || this.suppressZero != this.initialSuppressZero;

        private void Set(ref bool? field, bool? value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.HasChanges)));
        }
    }
}
