using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines a currency output class
    /// </summary>
    public class CurrencyOutput
    {
        /// <summary>
        /// Gets a collection of currencies.
        /// </summary>
        /// <remarks>
        /// This prevents API users from setting the currencies in a way that
        /// can't be serialized.
        /// The serialization and deserialization logic uses the CurrenciesContainer.
        /// </remarks>
        [XmlIgnore]
        public Collection<Currency> Currencies
        {
            // Throws if CurrencyContainer has been set to null.
            get { return this.CurrencyContainer.Currencies; }
        }

        /// <summary>
        /// Gets or sets the currency container.
        /// </summary>
        [XmlElement("currencies")]
        public CurrenciesContainer CurrencyContainer { get; set; } = new CurrenciesContainer();
    }
}
