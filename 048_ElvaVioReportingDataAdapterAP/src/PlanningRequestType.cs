/*
 * Kinds of planning request, passed to one IPlanningDataProviderFactory Create overload.
 */
namespace ElvaVio.Reporting.DataAdapter.AP;
public enum PlanningRequestType
{
    Default, // default 
    Instance,
    Telemetry
}
