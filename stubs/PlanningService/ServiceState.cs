// Stands in for the maker's planning service: the state the running stand-in shares between
// requests (the model, the issued tickets and the unsaved cell values).
namespace PlanningService
{
    using System.Collections.Generic;

    /// <summary>
    /// The state of the running service.
    /// </summary>
    public static class ServiceState
    {
        /// <summary>
        /// Gets or sets the served model.
        /// </summary>
        public static ServiceModel Model { get; set; }

        /// <summary>
        /// Gets or sets the issued tickets.
        /// </summary>
        public static TicketStore Tickets { get; set; }

        /// <summary>
        /// Gets each user's unsaved cell values (by <see cref="ModelInstance.Key"/>), by user, instance,
        /// sheet, version and level: a cvUpdate adds to them, a sheet load or a commit drops them.
        /// </summary>
        public static Dictionary<string, Dictionary<string, double?>> Unsaved { get; } = new Dictionary<string, Dictionary<string, double?>>();
    }
}
