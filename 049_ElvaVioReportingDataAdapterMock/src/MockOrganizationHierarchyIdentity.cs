/*
 * Gives the mock layer an organization hierarchy identity that adds nothing beyond its
 * MockReportElementIdentity base.
 */
namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockOrganizationHierarchyIdentity : MockReportElementIdentity, IOrganizationHierarchyIdentity
    {
        public MockOrganizationHierarchyIdentity(int id, ReportElementType elementType)
            : base(id, elementType)
        {
        }
    }
}
