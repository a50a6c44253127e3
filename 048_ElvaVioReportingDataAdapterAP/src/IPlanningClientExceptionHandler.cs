/*
 * Contract for turning a planning client exception into a data source exception.
 */
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal interface IPlanningClientExceptionHandler
    {
        PlanningDataSourceException ToDataSourceException(PlanningClientException ex);
    }
}
