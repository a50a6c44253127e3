namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents a Model Element, an ADS object or customer object and allows access to its core data.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Gets the id of the entity.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the unique name of the entity.
        /// </summary>
        string UniqueName { get; }

        /// <summary>
        /// Gets the name (or caption) of the entity.
        /// </summary>
        string Name { get; }
    }
}
