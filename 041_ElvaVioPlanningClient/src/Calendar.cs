using ElvaVio.Common;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines calendar
    /// </summary>
    public class Calendar
    {
        /// <summary>
        /// Gets or sets id.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is default.
        /// </summary>
        [XmlAttribute("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
