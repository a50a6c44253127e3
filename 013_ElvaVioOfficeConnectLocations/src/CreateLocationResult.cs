using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A created location, with the correlation id of the request it answers.
    /// </summary>
    public class CreateLocationResult
    {
        public CreateLocationResult(Location location, Guid correlationId)
        {
            this.Location = location;
            this.CorrelationId = correlationId;
        }

        public Location Location { get; }

        public Guid CorrelationId { get; }
    }
}
