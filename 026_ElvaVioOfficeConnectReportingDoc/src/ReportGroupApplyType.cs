/*
 * Says where a report group is applied; the later names are aliases of the first three values and
 * compare equal to them.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public enum ReportGroupApplyType
    {
        ImmediateChildren,
        Siblings,
        Before,
        AddSelectionAsChildren = ImmediateChildren,
        AddSelectionAsSiblings = Siblings,
        SiblingsAsGroup = Siblings,
        ImmediateDescendantsInSeparateGroups = ImmediateChildren
    }
}
