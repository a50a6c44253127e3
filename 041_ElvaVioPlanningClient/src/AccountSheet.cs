using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Contains the sheet id, used in the <see cref="AccountRequest"/>
    /// in place of the <see cref="AccountsContainer"/>.
    /// </summary>
    public sealed class AccountSheet
    {
        /// <summary>
        /// Gets or sets the account sheet's ID.
        /// </summary>
        /// <value>
        /// The sheet's ID.
        /// </value>
        [XmlAttribute("id")]
        public int Id { get; set; }
    }
}
