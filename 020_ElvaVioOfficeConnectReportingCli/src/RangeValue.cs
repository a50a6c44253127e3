using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The value of one cell of a range, with its location and whether the cell holds an error.
    /// </summary>
    public class RangeValue
    {
        public RangeValue(object value, ILocationInfo locationInfo)
            : this(value, false, locationInfo)
        {
        }

        public RangeValue(object value, bool isError, ILocationInfo locationInfo)
        {
            Value = value;
            IsError = isError;
            LocationInfo = locationInfo;
        }

        public object Value { get; }

        public bool IsError { get; }

        public ILocationInfo LocationInfo { get; }
    }
}
