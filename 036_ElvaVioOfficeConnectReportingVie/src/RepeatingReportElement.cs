using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// An element that a report can be repeated for; a copy of the report is made for each one chosen.
    /// </summary>
    public class RepeatingReportElement : INotifyPropertyChanged
    {
        private bool isSelected;

        public RepeatingReportElement(ReportElementIdentity identity, string name)
        {
            this.Identity = identity;
            this.Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReportElementIdentity Identity { get; }

        public string Name { get; }

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged();
            }
        }

        public override string ToString() => this.Name;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
