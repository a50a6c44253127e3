using System.Collections.ObjectModel;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Output of an account export. The accounts sit inside an "accounts" element that carries a
    /// sequence number.
    /// </summary>
    public class AccountOutput
    {
        /// <summary>
        /// Gets a collection of accounts.
        /// </summary>
        /// <remarks>
        /// This prevents API users from setting the accounts in a way that
        /// can't be serialized.
        /// The serialization and deserialization logic uses the AccountContainer.
        /// </remarks>
        [XmlIgnore]
        public Collection<Account> Accounts
        {
            // AccountsContainer has a public setter, so this getter throws if someone assigns null
            // to it.
            get { return this.AccountsContainer.Accounts; }
        }

        /// <summary>
        /// This wrapper is what XmlSerializer reads and writes. Accounts is only a shortcut into
        /// it.
        /// </summary>
        [XmlElement("accounts")]
        public AccountsContainer AccountsContainer { get; set; } = new AccountsContainer();
    }
}
