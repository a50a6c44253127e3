/*
 * Two contracts for checking whether a document is at its latest version, reading its version and
 * revision numbers and updating it, one synchronous and one task-based.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System.Threading.Tasks;

    public interface IVersionedDocument
    {        
        bool IsLatestVersion { get; }
        
        int CurrentVersion { get; }
            
        int CurrentRevision { get; }
            
        void UpdateVersion();                
    }

    public interface IVersionedDocumentAsync
    {
        Task<bool> IsLatestVersionAsync();
       
        Task<int> GetCurrentVersionAsync();
      
        Task<int> GetCurrentRevisionAsync();
       
        Task UpdateVersionAsync();
    }
}
