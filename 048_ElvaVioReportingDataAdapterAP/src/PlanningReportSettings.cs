/*
 * Holds planning report defaults and the level-currency switch, with deep cloning and XML
 * serialization. Only UseLevelCurrency is written and read, as an XML attribute. The other
 * settings are not serialized, so after a round trip they take their initializer values.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public class PlanningReportSettings : IReportSettings, IXmlSerializable, IDeepCloneable<IReportSettings>
    {
        private const string UseLevelCurrencyAttributeName = "UseLevelCurrency";

        /// <summary>
        /// Gets or sets whether users should be able to filter reports by any unknown dimensions.
        /// </summary>
        public virtual bool EnableUnknownFilters { get; set; }

        /// <summary>
        /// Copies all five settings, including the defaults whose setters are private and can
        /// therefore only be set from inside this class.
        /// </summary>
        public IReportSettings DeepClone()
        {
            return new PlanningReportSettings
            {
                AreDatesRelativeDefault = this.AreDatesRelativeDefault,
                ClearDataOnSaveDefault = this.ClearDataOnSaveDefault,
                RoundingDefault = this.RoundingDefault,
                UseLevelCurrency = this.UseLevelCurrency,
                EnableUnknownFilters = this.EnableUnknownFilters
            };
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null) 
            {
                throw new ArgumentNullException("reader");
            }

            // A missing attribute leaves UseLevelCurrency at its current value, which is true for
            // a new object.
            if (reader.GetAttribute(UseLevelCurrencyAttributeName) != null)
            {
                this.UseLevelCurrency = reader.GetAttributeValue<bool>(UseLevelCurrencyAttributeName);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // XmlConvert writes the bool as lowercase true or false, which the read above turns
            // back into the same value.
            writer.WriteAttributeString(UseLevelCurrencyAttributeName, XmlConvert.ToString(this.UseLevelCurrency));
        }

        public bool UseLevelCurrency { get; set; } = true;

        public virtual bool AreDatesRelativeDefault { get; private set; } = true;

        public virtual int RoundingDefault { get; private set; } = 3;

        public virtual bool ClearDataOnSaveDefault { get; private set; } = true;
    }
}
