/*
 * Declares a cache of locations whose only operation is emptying it.
 */
namespace ElvaVio.OfficeConnect.Locations
{
    public interface ILocationCache
    {
        void Clear();
    }
}
