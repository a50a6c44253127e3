namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Marks the identity of an element of an organization hierarchy, whose elements carry their
    /// own currency (see <see cref="IHierarchyResult"/>).
    /// </summary>
    public interface IOrganizationHierarchyIdentity
    {
    }
}
