using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The repeating reports dialog: the element type the report is repeated over, the elements
    /// chosen (one copy of the report each) and how the copies are named.
    /// </summary>
    public class RepeatingReportsViewModel : INotifyPropertyChanged
    {
        private readonly string reportName;
        private readonly Dictionary<ReportElementType, List<RepeatingReportElement>> elementsByType;
        private ReportElementType selectedElementType;
        private RepeatingReportsNameOption selectedReportNameOption;
        private bool refreshRepeatedReports = true;

        public RepeatingReportsViewModel(ReportElementResult elements, string reportName, IEnumerable<ReportElementType> excludedTypes)
        {
            Throw.IfNull(elements, nameof(elements));
            this.reportName = Throw.IfNullOrEmpty(reportName, nameof(reportName));
            var excluded = new HashSet<ReportElementType>(excludedTypes ?? Enumerable.Empty<ReportElementType>());

            // Every element of the tree that is not of an excluded type can repeat the report; the
            // elements are kept in tree order under their type.
            this.elementsByType = elements.ElementTrees
                .SelectMany(root => root)
                .Where(node => node.Value?.Id is ReportElementIdentity)
                .Select(node => new { Identity = (ReportElementIdentity)node.Value.Id, node.Value.Name })
                .Where(e => e.Identity.ElementType != null && !excluded.Contains(e.Identity.ElementType))
                .GroupBy(e => e.Identity.ElementType)
                .ToDictionary(g => g.Key, g => g.GroupBy(e => e.Identity).Select(d => new RepeatingReportElement(d.Key, d.First().Name)).ToList());

            this.ElementTypes = new ObservableCollection<ReportElementType>(this.elementsByType.Keys);
            this.SelectedElementType = this.ElementTypes.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets a value indicating whether any element type can repeat the report.</summary>
        public bool HasElementTypes => this.ElementTypes.Count > 0;

        public ObservableCollection<ReportElementType> ElementTypes { get; }

        /// <summary>Gets or sets the element type the report is repeated over.</summary>
        public ReportElementType SelectedElementType
        {
            get => this.selectedElementType;
            set
            {
                this.selectedElementType = value;
                this.Elements = value != null && this.elementsByType.TryGetValue(value, out List<RepeatingReportElement> list)
                    ? list
                    : new List<RepeatingReportElement>();
                this.NameOptions = value == null
                    ? new List<RepeatingReportsNameOption>()
                    : Delimiter.All.SelectMany(d => new[]
                    {
                        new RepeatingReportsNameOption(this.reportName, value.Name, d, true),
                        new RepeatingReportsNameOption(this.reportName, value.Name, d, false)
                    }).ToList();
                this.SelectedReportNameOption = this.NameOptions.FirstOrDefault();
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.Elements));
                this.OnPropertyChanged(nameof(this.NameOptions));
            }
        }

        /// <summary>Gets the elements of the chosen type.</summary>
        public IEnumerable<RepeatingReportElement> Elements { get; private set; }

        /// <summary>Gets the ways the copies can be named.</summary>
        public IEnumerable<RepeatingReportsNameOption> NameOptions { get; private set; }

        public RepeatingReportsNameOption SelectedReportNameOption
        {
            get => this.selectedReportNameOption;
            set
            {
                this.selectedReportNameOption = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets the elements chosen.</summary>
        public IEnumerable<ReportElementIdentity> SelectedIdentities => this.Elements.Where(e => e.IsSelected).Select(e => e.Identity).ToList();

        /// <summary>Gets or sets a value indicating whether the copies are refreshed once made.</summary>
        public bool RefreshRepeatedReports
        {
            get => this.refreshRepeatedReports;
            set
            {
                this.refreshRepeatedReports = value;
                this.OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
