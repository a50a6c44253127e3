/*
 * Exposes the PlanningViewInfo of the active planning view as a read-only property.
 */
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    public interface IPlanningViewProvider
    {
        PlanningViewInfo ActivePlanningViewInfo { get; }
    }
}
