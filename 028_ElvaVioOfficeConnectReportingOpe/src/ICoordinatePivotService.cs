/*
 * Pairs a coordinate pivot action with a check of whether it can run.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public interface ICoordinatePivotService
    {
        void PivotCoordinate();
        bool CanPivotCoordinate();
    }
}
