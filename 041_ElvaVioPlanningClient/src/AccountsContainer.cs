using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Accounts uses XmlElement rather than XmlArray, so each "account" element is a direct child
    /// of this container and not wrapped in a further element.
    /// </summary>
    public class AccountsContainer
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
        /// Gets a collection of accounts.
        /// </summary>
        [XmlElement("account")]
        public Collection<Account> Accounts { get; } = new Collection<Account>();
    }
}
