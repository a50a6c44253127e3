using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Holds levels plus an eliminations flag kept as a string attribute.
    /// </summary>
    public class LevelsContainer
    {
        /// <summary>
        /// Gets a value indicating whether this instance has dimension values that define eliminations.
        /// </summary>
        [XmlIgnore]
        public bool HasEliminations { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has dimension values that define eliminations.
        /// </summary>
        [XmlAttribute("hasEliminations")]
        public string HasEliminationsValue
        {
            // Always written as "1" or "0".
            get { return this.HasEliminations ? "1" : "0"; }
            // XmlConvert accepts "1", "0", "true" and "false". Other text, or a null value,
            // throws.
            set { this.HasEliminations = XmlConvert.ToBoolean(value); }
        }

        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>
        /// The sequence number.
        /// </value>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets a collection of levels.
        /// </summary>
        [XmlElement("level")]
        public Collection<Level> Levels { get; } = new Collection<Level>();
    }
}
