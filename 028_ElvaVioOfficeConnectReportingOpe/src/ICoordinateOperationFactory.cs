using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Creates a coordinate operation.
    /// </summary>
    public interface ICoordinateOperationFactory
    {
        /// <summary>
        /// Creates an operation as described by the action.
        /// </summary>
        ICoordinateOperation Create(CoordinateAction coordinateAction);
    }
}
