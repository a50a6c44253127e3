namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Describes the capabilities of an IDataAdapter instance.
    /// </summary>
    public interface IDataAdapterIdentity
    {
        /// <summary>
        /// The unique numeric identifier of the IDataAdapter. Defined in Supernova metadata.
        /// </summary>
        int Id { get; }
        
        /// <summary>
        /// The invariant display name for the IDataAdapter.
        /// </summary>
        string Name { get; }
    }
}
