using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Retrieves the account elements for the account dimension, available version, or sheet.
    /// </summary>
    [XmlRoot("response")]
    public class AccountResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output of a successful call including the available accounts.
        /// </summary>
        [XmlElement("output")]
        public AccountOutput Output { get; set; }
    }
}
