/*
 * Holds the list of sheets returned by a sheet export.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExportPlanningSheets;

public class SheetOutput
{
    public SheetOutput()
    {
        this.Sheets = new Collection<Sheet>();
    }

    /// <summary>
    /// XmlSerializer chooses the concrete Sheet subtype from the child element name and adds each
    /// item to the collection created in the constructor.
    /// </summary>
    [XmlArray("sheets")]
    [XmlArrayItem("cube-sheet", typeof(CubeSheet))]
    [XmlArrayItem("modeled-sheet", typeof(ModeledSheet))]
    [XmlArrayItem("standard-sheet", typeof(StandardSheet))]
    public Collection<Sheet> Sheets { get; }
}
