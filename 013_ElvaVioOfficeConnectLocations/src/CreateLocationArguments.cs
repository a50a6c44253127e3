using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A request to create one location. The correlation id comes back in the matching
    /// <see cref="CreateLocationResult" />.
    /// </summary>
    public class CreateLocationArguments : CreateLocationArguments<Guid>
    {
        /// <summary>
        /// Creates a request with a new correlation id.
        /// </summary>
        public CreateLocationArguments(ILocationInfo locationInfo)
            : this(locationInfo, Guid.NewGuid())
        {
        }

        public CreateLocationArguments(ILocationInfo locationInfo, Guid correlationId)
            : base(locationInfo, correlationId)
        {
        }
    }
}
