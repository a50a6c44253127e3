using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Wraps the currencies under a "currencies" element with a sequence number. Each "currency"
    /// element is a direct child.
    /// </summary>
    public class CurrenciesContainer
    {
        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>
        /// The sequence number.
        /// </value>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets a collection of currencies.
        /// </summary>
        [XmlElement("currency")]
        public Collection<Currency> Currencies { get; } = new Collection<Currency>();
    }
}
