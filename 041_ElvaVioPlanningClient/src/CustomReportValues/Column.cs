using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues;

/// <summary>
/// A report request column.
/// </summary>
public sealed class Column
{
    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    [XmlAttribute("id")]
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the coordinates.
    /// </summary>
    [XmlArray("coords")]
    [XmlArrayItem("coord")]
    public Collection<Coordinate> Coordinates { get; private set; }

    /// <summary>
    /// Method required by XmlSerializer to determine whether to serialize
    /// the Coordinates collection.
    /// </summary>
    /// <returns>
    /// True if the coordinates collection exists and has at least one
    /// coordinate defined, false otherwise.
    /// </returns>
    public bool ShouldSerializeCoordinates()
    {
        // An empty list writes no coords element, not an empty one.
        return this.Coordinates != null && this.Coordinates.Count > 0;
    }

    /// <summary>
    /// Initializes a new instance of the Column class.
    /// </summary>
    public Column()
    {
        this.Coordinates = new Collection<Coordinate>();
    }
}
