using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A cell reference to store, paired with a value of the caller's. The data source replaces
    /// the location info with the stored one, which carries the new key.
    /// </summary>
    /// <typeparam name="T">The type of the correlation value.</typeparam>
    public class CreateCellReferenceArguments<T>
    {
        public CreateCellReferenceArguments(CellReferenceLocationInfo locationInfo)
            : this(default(T), locationInfo)
        {
        }

        public CreateCellReferenceArguments(T correlationId, CellReferenceLocationInfo locationInfo)
        {
            this.CorrelationId = correlationId;
            this.LocationInfo = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));
        }

        public T CorrelationId { get; }

        public CellReferenceLocationInfo LocationInfo { get; set; }
    }
}
