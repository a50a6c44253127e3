using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The options of an expansion: where the new rows or columns go and which descendants are
    /// left out. The options start from the hierarchy options of the expanded location.
    /// </summary>
    public class ExpandOptionsViewModel : INotifyPropertyChanged
    {
        private bool expandAfter;
        private bool excludeNoDataDescendants;
        private bool includeRootInjectedOnDescendants;
        private bool excludeUncategorized;
        private bool excludeElimination;

        public ExpandOptionsViewModel(bool isRow, bool areEliminationOptionsSupported, HierarchyOptions hierarchyOptions, bool isDescendant)
        {
            this.IsRow = isRow;
            this.AreEliminationOptionsSupported = areEliminationOptionsSupported;
            this.IsDescendant = isDescendant;
            if (hierarchyOptions != null)
            {
                this.expandAfter = hierarchyOptions.ExpandAfter;
                this.includeRootInjectedOnDescendants = hierarchyOptions.IncludeRootInjectedOnDescendants;
                this.excludeUncategorized = hierarchyOptions.ExcludeUncategorized;
                this.excludeElimination = hierarchyOptions.ExcludeElimination;
            }
            else
            {
                this.expandAfter = true;
                this.includeRootInjectedOnDescendants = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets a value indicating whether rows (rather than columns) are expanded.</summary>
        public bool IsRow { get; }

        /// <summary>Gets a value indicating whether the uncategorized and elimination options are offered.</summary>
        public bool AreEliminationOptionsSupported { get; }

        /// <summary>Gets a value indicating whether the expanded location is a descendant of an expansion.</summary>
        public bool IsDescendant { get; }

        /// <summary>Gets or sets a value indicating whether new rows go below (columns to the right of) the expanded one.</summary>
        public bool ExpandAfter
        {
            get => this.expandAfter;
            set => this.Set(ref this.expandAfter, value);
        }

        /// <summary>Gets or sets a value indicating whether descendants without data are left out.</summary>
        public bool ExcludeNoDataDescendants
        {
            get => this.excludeNoDataDescendants;
            set => this.Set(ref this.excludeNoDataDescendants, value);
        }

        /// <summary>Gets or sets a value indicating whether the injected root is kept on descendants.</summary>
        public bool IncludeRootInjectedOnDescendants
        {
            get => this.includeRootInjectedOnDescendants;
            set => this.Set(ref this.includeRootInjectedOnDescendants, value);
        }

        public bool ExcludeUncategorized
        {
            get => this.excludeUncategorized;
            set => this.Set(ref this.excludeUncategorized, value);
        }

        public bool ExcludeElimination
        {
            get => this.excludeElimination;
            set => this.Set(ref this.excludeElimination, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user refused to leave out descendants without
        /// data where the location has overrides.
        /// </summary>
        public bool BlockedExpandWithOverrides { get; set; }

        private void Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
