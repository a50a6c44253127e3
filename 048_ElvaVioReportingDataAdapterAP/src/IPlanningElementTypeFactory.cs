using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents an interface for creating planning schema element types.
    /// </summary>
    public interface IPlanningElementTypeFactory
    {
        /// <summary>
        /// Gets the built in types.
        /// </summary>
        /// <value>The built in types.</value>
        IEnumerable<PlanningElementType> BuiltInTypes { get; }

        /// <summary>
        /// Gets the account element type.
        /// </summary>
        /// <value>The account element type.</value>
        PlanningElementType AccountElementType { get; }

        /// <summary>
        /// Gets the currency element type.
        /// </summary>
        /// <value>The currency element type.</value>
        PlanningElementType CurrencyElementType { get; }

        /// <summary>
        /// Gets the level element type.
        /// </summary>
        /// <value>The level element type.</value>
        PlanningElementType LevelElementType { get; }

        /// <summary>
        /// Gets the time element type.
        /// </summary>
        /// <value>The time element type.</value>
        PlanningElementType TimeElementType { get; }

        /// <summary>
        /// Gets the version element type.
        /// </summary>
        /// <value>The version element type.</value>
        PlanningElementType VersionElementType { get; }

        /// <summary>
        /// Gets the context element type.
        /// </summary>
        /// <value>The context element type.</value>
        PlanningElementType ContextElementType { get; }

        /// <summary>
        /// Gets the built in adapter id.
        /// </summary>
        /// <returns>The current adapter id.</returns>
        int GetAdapterId();

        /// <summary>
        /// Creates a model-specific element type for the given entityType/entityId
        /// </summary>
        PlanningElementType Create(EntityType entityType, string entityId);

        /// <summary>
        /// Creates a model-specific element type for the given entityType/entityId with a specified name
        /// </summary>
        PlanningElementType Create(EntityType entityType, string entityId, string name, bool isRestricted);
    }
}
