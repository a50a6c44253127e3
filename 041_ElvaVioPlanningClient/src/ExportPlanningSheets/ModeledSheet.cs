/*
 * Sheet subtype for modeled sheets, reporting PlanningSheetType.Modeled and carrying the
 * available-in-actuals XML attribute.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExportPlanningSheets;

public class ModeledSheet : Sheet
{
    [XmlAttribute("available-in-actuals")]
    public bool AvailableInActuals { get; set; }

    public override PlanningSheetType PlanningSheetType => PlanningSheetType.Modeled;
}
