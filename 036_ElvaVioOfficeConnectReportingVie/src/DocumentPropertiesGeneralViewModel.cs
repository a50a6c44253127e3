/*
 * Edits the general document properties: the report date, the currency choice and several options.
 * Some values live only on the definition's options, some are read from the settings info and
 * written to both the info and the definition, and the currency choice is written into the
 * definition's report settings for one data adapter. The calendar range, the adapter id and the
 * group and set-values flags are fixed when the view model is built and only exposed to the view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The general tab of the document properties: the report date, the currency and the options
    /// of the workbook's report document. Every change is made on the definition being edited.
    /// </summary>
    public class DocumentPropertiesGeneralViewModel : INotifyPropertyChanged
    {
        private readonly DocumentSettingsInfo documentSettingsInfo;
        private readonly ReportDocumentDefinition definition;
        /// <summary>
        /// Selects which report settings of the definition receive the currency choice in
        /// UseOrganizationHierarchyElementCurrency.
        /// </summary>
        private readonly int dataAdapterId;

        public DocumentPropertiesGeneralViewModel(
            DocumentSettingsInfo documentSettingsInfo,
            ReportDocumentDefinition definition,
            DateTime earliestCalendarDate,
            DateTime latestCalendarDate,
            int dataAdapterId,
            bool groupsEnabled,
            bool isSetValuesSupported)
        {
            this.documentSettingsInfo = documentSettingsInfo ?? throw new ArgumentNullException(nameof(documentSettingsInfo));
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.EarliestCalendarDate = earliestCalendarDate;
            this.LatestCalendarDate = latestCalendarDate;
            this.dataAdapterId = dataAdapterId;
            this.AreGroupsEnabled = groupsEnabled;
            this.IsSetValuesSupported = isSetValuesSupported;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime EarliestCalendarDate { get; }

        public DateTime LatestCalendarDate { get; }

        public bool AreGroupsEnabled { get; }

        public bool IsSetValuesSupported { get; }

        public string OrganizationHierarchyElementCurrencyDescription => this.documentSettingsInfo.OrganizationHierarchyElementCurrencyDescription;

        public string CorporateCurrencyDescription => this.documentSettingsInfo.CorporateCurrencyDescription;

        /// <summary>Gets or sets the report date; a date outside the calendar is brought back inside it.</summary>
        public DateTime ReportDate
        {
            get => this.definition.ReportDate;
            set
            {
                // Clamps the value into the calendar range: with a range from 2020-01-01 to
                // 2030-12-31, a value of 2019-06-15 becomes 2020-01-01, 2031-03-01 becomes
                // 2030-12-31, and 2025-05-10 is kept.
                DateTime date = value < this.EarliestCalendarDate ? this.EarliestCalendarDate : value > this.LatestCalendarDate ? this.LatestCalendarDate : value;
                // Only the day is stored; a value of 2025-05-10 14:30 is saved as 2025-05-10 at
                // midnight. The clamp runs before the time is dropped.
                this.definition.ReportDate = date.Date;
                this.OnPropertyChanged();
            }
        }

        public bool AreDatesRelativeByDefault
        {
            get => this.definition.Options.AreDatesRelativeByDefault;
            set
            {
                this.definition.Options.AreDatesRelativeByDefault = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether values are in the currency of the organization hierarchy element rather than the corporate one.</summary>
        public bool UseOrganizationHierarchyElementCurrency
        {
            // Read from the settings info rather than from the definition, so the box shows what
            // the info holds even if the definition's report settings hold another value.
            get => this.documentSettingsInfo.SettingsOptionInfo.UseOrganizationHierarchyElementCurrency;
            set
            {
                this.documentSettingsInfo.SettingsOptionInfo.UseOrganizationHierarchyElementCurrency = value;
                // Written to the report settings returned for this data adapter, the setting the
                // definition carries for that adapter.
                this.definition.GetOrAddReportSettings(this.dataAdapterId).UseLevelCurrency = value;
                this.OnPropertyChanged();
            }
        }

        public bool ClearDataOnSave
        {
            // Like the currency choice, this is read from the settings info but written to the
            // info and to the definition's options.
            get => this.documentSettingsInfo.SettingsOptionInfo.ClearDataOnSave;
            set
            {
                this.documentSettingsInfo.SettingsOptionInfo.ClearDataOnSave = value;
                this.definition.Options.ClearDataOnSave = value;
                this.OnPropertyChanged();
            }
        }

        public bool UpdateReportGroupsOnRefresh
        {
            // Lives only on the definition's options; the settings info is neither read nor
            // written here.
            get => this.definition.Options.UpdateReportGroupsOnRefresh;
            set
            {
                this.definition.Options.UpdateReportGroupsOnRefresh = value;
                this.OnPropertyChanged();
            }
        }

        public bool HighlightSetValuesEditableCells
        {
            get => this.definition.Options.HighlightSetValuesEditableCells;
            set
            {
                this.definition.Options.HighlightSetValuesEditableCells = value;
                this.OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
