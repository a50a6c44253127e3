// Stands in for the maker's planning service: the state the running stand-in shares between
// requests (the model and the issued tickets).
namespace PlanningService
{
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
    }
}
