/*
 * Sheet subtype for cube sheets; it reports PlanningSheetType.Cube and adds nothing else.
 */
namespace ElvaVio.Planning.Client.ExportPlanningSheets;

public class CubeSheet : Sheet
{
    public override PlanningSheetType PlanningSheetType => PlanningSheetType.Cube;
}
