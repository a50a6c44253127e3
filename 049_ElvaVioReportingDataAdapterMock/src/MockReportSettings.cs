/*
 * Holds the settings for one mock report and carries them through XML serialization and deep
 * cloning. Only UseLevelCurrency is stored: WriteXml writes it as a single attribute and ReadXml
 * reads it back. The adapter id comes from the constructor, and the three Default properties are
 * fixed values. When the attribute is missing, ReadXml keeps the current value, which is true
 * unless it was changed.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockReportSettings : IReportSettings, IXmlSerializable, IDeepCloneable<IReportSettings>
    {
        private const string UseLevelCurrencyAttributeName = "UseLevelCurrency";

        /// <summary>
        /// Gets the id of the DataAdapter to use for this report.
        /// </summary>
        public Int32 DataAdapterId { get; }

        public bool AreDatesRelativeDefault => true;

        public int RoundingDefault => 2;

        public bool ClearDataOnSaveDefault => true;

        public bool EnableUnknownFilters { get; set; }
        public bool UseLevelCurrency { get; set; } = true;

        public MockReportSettings(int adapterId)
        {
            DataAdapterId = adapterId;
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.GetAttribute(UseLevelCurrencyAttributeName) != null)
            {
                UseLevelCurrency = reader.GetAttributeValue<bool>(UseLevelCurrencyAttributeName);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // XmlConvert writes the lowercase XML boolean form "true" or "false", which ReadXml
            // parses back.
            writer.WriteAttributeString(UseLevelCurrencyAttributeName, XmlConvert.ToString(UseLevelCurrency));
        }

        /// <summary>
        /// The clone gets the adapter id and UseLevelCurrency; EnableUnknownFilters starts at its
        /// default of false.
        /// </summary>
        public IReportSettings DeepClone()
        {
            return new MockReportSettings(this.DataAdapterId)
            {
                UseLevelCurrency = this.UseLevelCurrency,
            };
        }
    }
}
