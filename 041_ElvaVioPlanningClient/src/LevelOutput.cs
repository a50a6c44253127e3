using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Output of a level export. The levels sit inside a container that also carries flags.
    /// </summary>
    public class LevelOutput
    {
        /// <summary>
        /// Gets a collection of levels.
        /// </summary>
        /// <remarks>
        /// This prevents API users from setting the levels in a way that
        /// can't be serialized.
        /// The serialization and deserialization logic uses the LevelContainer.
        /// </remarks>
        [XmlIgnore]
        public Collection<Level> Levels
        {
            // Throws if LevelsContainer has been set to null.
            get { return this.LevelsContainer.Levels; }
        }

        /// <summary>
        /// This container is the element XmlSerializer reads and writes. Levels is only a shortcut
        /// into it.
        /// </summary>
        [XmlElement("levels")]
        public LevelsContainer LevelsContainer { get; set; } = new LevelsContainer();
    }
}
