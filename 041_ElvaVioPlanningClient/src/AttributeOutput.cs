using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The output for the attribute request
    /// </summary>
    public class AttributeOutput
    {
        /// <summary>
        /// Gets the collection of attributes
        /// </summary>
        /// <value>
        /// The collection of attributes
        /// </value>
        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public Collection<Attribute> Attributes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeOutput" /> class.
        /// </summary>
        public AttributeOutput()
        {
            // The setter is private, so the collection set here is the one XmlSerializer fills on
            // read.
            this.Attributes = new Collection<Attribute>();
        }
    }
}
