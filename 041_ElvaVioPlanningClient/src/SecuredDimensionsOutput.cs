using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines the properties for Secured Dimensions metadata
    /// </summary>
    public class SecuredDimension
    {
        /// <summary>
        /// Gets or sets the Id of the secured dimension
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the dimension
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the secured dimension
        /// </summary>
        [XmlAttribute("type")]
        public SecuredDimensionType DimensionType { get; set; }
    }

    /// <summary>
    /// Securded dimension options.
    /// </summary>
    public sealed class SecuredDimensionOptions
    {
        /// <summary>
        /// Gets or sets the securded dimension filter cirteria.
        /// </summary>
        [XmlAttribute("filterBy")]
        public SecuredDimensionsFilterByType FilterBy { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SecuredDimensionOptions()
        {
        }

        /// <summary>
        /// Parameterized Ctor
        /// </summary>
        /// <param name="filterBy">the secured dimension filter criteria</param>
        public SecuredDimensionOptions(SecuredDimensionsFilterByType filterBy)
        {
            FilterBy = filterBy;
        }
    }

    /// <summary>
    /// Simple POCO object for holding collection of secured dimension.
    /// </summary>
    public class SecuredDimensionsOutput
    {
        /// <summary>
        /// Gets the collection of security dimensions
        /// </summary>
        [System.Xml.Serialization.XmlArray("securedDimensions")]
        [System.Xml.Serialization.XmlArrayItem("dimension")]
        public Collection<SecuredDimension> SecuredDimensions { get; } = new Collection<SecuredDimension>();
    }
}
