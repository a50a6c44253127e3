using System.Threading.Tasks;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// This interface is used to provide the instance trees currently opened in the VSTO add-in environment.
    /// </summary>
    public interface IInstanceTreeProvider
    {
        /// <summary>
        /// Gets the open data instance trees in the application.
        /// </summary>
        Task<IEnumerable<InstanceTreeResult>> GetInstanceTrees();
    }
}
