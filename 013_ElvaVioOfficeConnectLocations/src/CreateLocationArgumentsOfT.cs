using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A location info paired with a value of the caller's, by which the caller matches the
    /// created location to its request.
    /// </summary>
    /// <typeparam name="T">The type of the correlation value.</typeparam>
    public class CreateLocationArguments<T>
    {
        public CreateLocationArguments(ILocationInfo locationInfo, T correlationId)
        {
            this.LocationInfo = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));
            this.CorrelationId = correlationId;
        }

        public ILocationInfo LocationInfo { get; }

        public T CorrelationId { get; }
    }
}
