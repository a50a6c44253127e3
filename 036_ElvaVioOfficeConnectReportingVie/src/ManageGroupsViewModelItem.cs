/*
 * Wraps one report group for the group list: counts, dates and the display name are read live from
 * the group, while sheet and location data are set by whoever creates the item, and Invalidate
 * tells bindings to re-read everything.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ManageGroupsViewModelItem : INotifyPropertyChanged
    {
        public ReportGroupInfo ReportGroupInfo { get; }
        public int SheetIndex { get; set; }
        public string SheetName { get; set; }
        public Location FirstLocation { get; set; }
        public Location LastLocation { get; set; }
        /// <summary>
        /// Formatted anew on each read, so bindings see new counts only after a change notification
        /// such as Invalidate.
        /// </summary>
        public string GroupName => string.Format(CultureInfo.CurrentCulture, Strings.GroupNameFormat, this.PrimaryEntityName, this.EnabledCount, this.TotalCount);
        public string PrimaryEntityName { get; set; }
        /// <summary>
        /// Sums enabled elements over all tiers, e.g. tiers with 2 and 3 enabled elements give 5.
        /// </summary>
        public int EnabledCount => this.ReportGroupInfo.Group.ReportGroupTiers.Sum(t => t.EnabledElements.Count());
        public int TotalCount => this.ReportGroupInfo.Group.ReportGroupTiers.Sum(t => t.Elements.Count());
        /// <summary>
        /// Converted to local time on every read.
        /// </summary>
        public DateTime LastModifiedDate => this.ReportGroupInfo.Group.LastModifiedDate.ToLocalTime();
        public DateTime LastUpdatedDate => this.ReportGroupInfo.Group.LastUpdatedDate.ToLocalTime();

        public ManageGroupsViewModelItem(ReportGroupInfo reportGroupInfo)
        {
            this.ReportGroupInfo = reportGroupInfo ?? throw new ArgumentNullException(nameof(reportGroupInfo));
        }

        public void Invalidate()
        {
            // A null property name tells bindings that every property may have changed.
            this.OnPropertyChanged(null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
