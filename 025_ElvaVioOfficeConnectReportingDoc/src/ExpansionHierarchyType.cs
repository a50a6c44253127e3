/*
 * Standard expansion is value 0, the default for this type.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum ExpansionHierarchyType
    {
        Standard,
        Dynamic
    }
}
