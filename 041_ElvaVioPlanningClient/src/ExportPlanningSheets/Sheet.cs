/*
 * Abstract base for exported planning sheets that maps the sheet's XML attributes to properties,
 * with each subclass supplying only its PlanningSheetType.
 */
using System.Diagnostics;
using System.Xml.Serialization;


namespace ElvaVio.Planning.Client.ExportPlanningSheets;

[DebuggerDisplay("Name:{Name}")]
public abstract class Sheet : IEntity
{
    [XmlAttribute("prefix")]
    public string? Prefix { get; set; }

    [XmlAttribute("description")]
    public string? Description { get; set; }

    [XmlAttribute("id")]
    public string? Id { get; set; }

    [XmlAttribute("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Returns Name as the entity's unique name, so a sheet read without a name attribute yields
    /// null here despite the non-nullable type.
    /// </summary>
    public string UniqueName => this.Name!;

    [XmlAttribute("startInViewByPlanMode")]
    public bool StartInViewByPlanMode { get; set; }

    /// <summary>
    /// Only ModeledSheet carries this flag, so cube and standard sheets are always treated as
    /// available in actuals.
    /// </summary>
    public bool IsAvailableInActuals() => (this as ModeledSheet)?.AvailableInActuals ?? true;

    public abstract PlanningSheetType PlanningSheetType { get; }
}
