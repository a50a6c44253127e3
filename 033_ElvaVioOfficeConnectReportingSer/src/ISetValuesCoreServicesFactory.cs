/*
 * Factory for the two coordinate services: one finds writable coordinates, the other writes cell
 * values.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface ISetValuesCoreServicesFactory
    {
        IWritableCoordinatesService CreateWritableCoordinateService();

        IWriteCoordinatesService CreateWriteCoordinatesService();
    }
}
