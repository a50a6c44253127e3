/*
 * Gathers a document's settings into one immutable object: two currency descriptions, sample
 * integral and decimal numbers as text, rounding entries, option settings and suppression
 * settings.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public sealed class DocumentSettingsInfo
    {
        #region Public Properties

        public string OrganizationHierarchyElementCurrencyDescription { get; }

        public string CorporateCurrencyDescription { get; }
        
        public string SampleRawNumberIntegral { get; }

        public string SampleRawNumberDecimal { get; }

        /// <summary>
        /// Rounding entries may be an empty sequence; only null is rejected.
        /// </summary>
        public IEnumerable<RoundingInfo> RoundingInfo { get; }

        public SettingsOptionInfo SettingsOptionInfo { get; }

        public SuppressionInfo SuppressionInfo { get; }
        #endregion

        /// <summary>
        /// The rawNumberIntegral and rawNumberDecimal parameters feed the Sample-prefixed
        /// properties. Each string goes through Throw.IfNullOrEmpty and each object through
        /// Throw.IfNull, and the value each guard returns is what gets stored, so the guards both
        /// check the argument and pass it on.
        /// </summary>
        public DocumentSettingsInfo(string organizationHierarchyElementCurrencyDescription, string corporateCurrencyDescription, string rawNumberIntegral, string rawNumberDecimal,
            IEnumerable<RoundingInfo> roundingInfo, SettingsOptionInfo settingsOptionInfo, SuppressionInfo suppressionInfo)
        {
            OrganizationHierarchyElementCurrencyDescription = Throw.IfNullOrEmpty(organizationHierarchyElementCurrencyDescription, nameof(organizationHierarchyElementCurrencyDescription));
            CorporateCurrencyDescription = Throw.IfNullOrEmpty(corporateCurrencyDescription, nameof(corporateCurrencyDescription));
            SampleRawNumberIntegral = Throw.IfNullOrEmpty(rawNumberIntegral, nameof(rawNumberIntegral));
            SampleRawNumberDecimal = Throw.IfNullOrEmpty(rawNumberDecimal, nameof(rawNumberDecimal));
            RoundingInfo = Throw.IfNull(roundingInfo, nameof(roundingInfo));
            SettingsOptionInfo = Throw.IfNull(settingsOptionInfo, nameof(settingsOptionInfo));
            SuppressionInfo = Throw.IfNull(suppressionInfo, nameof(suppressionInfo));
        }
    }
}
