/*
 * Writes one content value; contravariant T lets a base-type writer stand in.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public interface IContentWriter<in T>
    {
        void Write(T content);
    }
}
