/*
 * Extends the report element identity with a read-only string Id.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    public interface IPlanningElementIdentity : IReportElementIdentity
    {
         string Id { get; }
    }
}
