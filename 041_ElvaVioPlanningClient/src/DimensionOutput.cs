/*
 * Holds a dimension response's output: dimension definitions and dimension values, each in its own
 * wrapper element.
 */
using ElvaVio.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class DimensionOutput
    {
        /// <summary>
        /// Both lists are get-only and created up front, so XmlSerializer adds items to them in
        /// place.
        /// </summary>
        [XmlArray("dimensions")]
        [XmlArrayItem("dimension")]
        public Collection<Dimension> Dimensions { get; } = new Collection<Dimension>();

        /// <summary>
        /// Gets the dimension values
        /// </summary>
        [XmlArray("dimensionValues")]
        [XmlArrayItem("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; } = new Collection<DimensionValue>();
    }
}
