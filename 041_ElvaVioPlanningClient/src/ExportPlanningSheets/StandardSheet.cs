/*
 * Sheet subtype for standard sheets; it reports PlanningSheetType.Standard and adds nothing else.
 */
namespace ElvaVio.Planning.Client.ExportPlanningSheets;

public class StandardSheet : Sheet
{
    public override PlanningSheetType PlanningSheetType => PlanningSheetType.Standard;
}
