/*
 * Two products; the other names are aliases sharing Reporting's or Planning's value.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum ProductIdentity
    {
        Reporting, 

        Planning,

        OfficeConnect = Reporting,

        Excel = Reporting,

        PlanningForExcel = Planning
    }
}
