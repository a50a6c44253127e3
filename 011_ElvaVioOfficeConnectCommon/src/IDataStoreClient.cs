/*
 * Contract for getting, storing and removing one content value, each in sync and async form; T
 * needs a parameterless constructor.
 */
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Common
{
    public interface IDataStoreClient<T> where T : new()
    {
        Task<T> GetContentAsync();

        T GetContent();

        Task StoreContentAsync(T content);

        void StoreContent(T content);

        Task RemoveContentAsync();

        void RemoveContent();
    }
}
