/*
 * Binds the formats tab of the document properties to two targets at once: every setter writes the
 * new value to the settings info object and to the report document definition, and every getter
 * reads it back from the definition. The four hide options share one flags value on the
 * definition, toggled bit by bit through SetSuppression, which also sets the matching boolean on
 * the suppression info. The rounding choices are captured once, when the view model is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The formats tab of the document properties: rounding, zeros for cells without data and the
    /// rows and columns hidden. Every change is made on the definition being edited.
    /// </summary>
    public class DocumentPropertiesFormatsViewModel : INotifyPropertyChanged
    {
        private readonly DocumentSettingsInfo documentSettingsInfo;
        private readonly ReportDocumentDefinition definition;

        public DocumentPropertiesFormatsViewModel(DocumentSettingsInfo documentSettingsInfo, ReportDocumentDefinition definition)
        {
            this.documentSettingsInfo = documentSettingsInfo ?? throw new ArgumentNullException(nameof(documentSettingsInfo));
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            // The roundings are copied into a list once, so later reads of RoundingOptions and the
            // SelectedRounding lookup all go over the same items.
            this.RoundingOptions = documentSettingsInfo.RoundingInfo.ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SampleRawNumberIntegral => this.documentSettingsInfo.SampleRawNumberIntegral;

        public string SampleRawNumberDecimal => this.documentSettingsInfo.SampleRawNumberDecimal;

        /// <summary>Gets the roundings to choose from, each with the sample number rounded.</summary>
        public IEnumerable<RoundingInfo> RoundingOptions { get; }

        public RoundingInfo SelectedRounding
        {
            // Finds the option whose Rounding equals the definition's; if the definition holds a
            // rounding not among the options, this yields null and no option shows as chosen.
            get => this.RoundingOptions.FirstOrDefault(r => r.Rounding == this.definition.Options.Rounding);
            set
            {
                // A null from the binding leaves both the settings info and the definition
                // unchanged, and no change is raised.
                if (value == null)
                {
                    return;
                }

                // The settings info and the definition are written together, so both hold the same
                // rounding after every non-null set.
                this.documentSettingsInfo.SettingsOptionInfo.Rounding = value.Rounding;
                this.definition.Options.Rounding = value.Rounding;
                this.OnPropertyChanged();
            }
        }

        public bool ShowZeroInCellsWithNoData
        {
            get => this.definition.Options.DisplayZeroForBlank;
            set
            {
                this.documentSettingsInfo.SettingsOptionInfo.ShowZeroInCellsWithNoData = value;
                this.definition.Options.DisplayZeroForBlank = value;
                this.OnPropertyChanged();
            }
        }

        public bool AutoFitColumnsOnRefresh
        {
            get => this.definition.Options.AutoFitColumnsOnRefresh;
            set
            {
                this.documentSettingsInfo.SettingsOptionInfo.AutoFitColumnsOnRefresh = value;
                this.definition.Options.AutoFitColumnsOnRefresh = value;
                this.OnPropertyChanged();
            }
        }

        public bool HideRowsWithAllZeros
        {
            // HasFlag tests only this one bit, so the other hide options in the same flags value
            // do not affect the result.
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.HideRowsWithAllZeros);
            set => this.SetSuppression(ReportSuppressions.HideRowsWithAllZeros, value, v => this.documentSettingsInfo.SuppressionInfo.HideRowsWithAllZeros = v);
        }

        public bool HideColumnsWithAllZeros
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.HideColumnsWithAllZeros);
            set => this.SetSuppression(ReportSuppressions.HideColumnsWithAllZeros, value, v => this.documentSettingsInfo.SuppressionInfo.HideColumnsWithAllZeros = v);
        }

        public bool HideRowsWithNoData
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.HideRowsWithNoData);
            set => this.SetSuppression(ReportSuppressions.HideRowsWithNoData, value, v => this.documentSettingsInfo.SuppressionInfo.HideRowsWithNoData = v);
        }

        public bool HideColumnsWithNoData
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.HideColumnsWithNoData);
            set => this.SetSuppression(ReportSuppressions.HideColumnsWithNoData, value, v => this.documentSettingsInfo.SuppressionInfo.HideColumnsWithNoData = v);
        }

        /// <summary>
        /// The calling property's name reaches propertyName through CallerMemberName, so the change
        /// raised is the one for HideRowsWithNoData and not for SetSuppression.
        /// </summary>
        private void SetSuppression(ReportSuppressions suppression, bool value, Action<bool> setInfo, [CallerMemberName] string propertyName = null)
        {
            setInfo(value);
            // Setting ORs the bit in and clearing ANDs with its complement, so the other bits stay
            // as they were; for example, with only HideRowsWithAllZeros set, turning
            // HideRowsWithNoData on gives both bits, and turning it off again gives only
            // HideRowsWithAllZeros. Setting a bit that is already set leaves the flags value the
            // same.
            this.definition.Suppressions = value ? this.definition.Suppressions | suppression : this.definition.Suppressions & ~suppression;
            this.OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
