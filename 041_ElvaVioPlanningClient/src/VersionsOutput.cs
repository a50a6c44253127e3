using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Simple POCO object for the filter options for versions api.
    /// </summary>
    public class VersionInclude
    {
        /// <summary>
        /// Gets or sets if scenario versions to be included or excluded.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("scenarios")]
        public bool IncludeScenarios { get; set; } = false;
    }

    /// <summary>
    /// Simple POCO object for holding output of versions api.
    /// </summary>
    public class VersionOutput
    {
        /// <summary>
        /// Gets the collection of versions
        /// </summary>
        [XmlIgnore]
        public Collection<Version> Versions { get { return this.VersionsContainer.Versions; } }

        /// <summary>
        /// Gets the container for the version nodes.
        /// </summary>
        [XmlElement("versions")]
        public VersionsContainer VersionsContainer { get; set; } = new VersionsContainer();
    }
}
