namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Marks the identity of an element that stands for an element type (e.g. a dimension) rather
    /// than for one of its members.
    /// </summary>
    public interface ITypeElementIdentity
    {
    }
}
