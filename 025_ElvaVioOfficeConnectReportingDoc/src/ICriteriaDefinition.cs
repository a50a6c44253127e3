/*
 * A report criteria object with a flag that switches it on or off.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public interface ICriteriaDefinition
    {
        ReportCriteria Criteria { get; set; }
        bool IsCriteriaEnabled { get; set; }
    }
}
