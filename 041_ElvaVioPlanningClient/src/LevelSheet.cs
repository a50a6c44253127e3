using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Contains the sheet id, used in the <see cref="LevelRequest"/>
    /// in place of the <see cref="LevelsContainer"/>.
    /// </summary>
    public class LevelSheet
    {
        /// <summary>
        /// Gets or sets the model's sheet ID.
        /// </summary>
        /// <value>
        /// The sheet's ID.
        /// </value>
        [XmlAttribute("id")]
        public int SheetId { get; set; }
    }
}
