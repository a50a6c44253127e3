/*
 * Exposes the current data instance, flags telling whether one is active and holds data, and a
 * setter replacing it with property values.
 */
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDataInstanceClient
    {
        Task<DataInstance> GetDataInstanceAsync();
        bool HasData { get; }
        bool HasActiveInstance { get; }
        void SetNewInstance(DataInstance newInstance, IEnumerable<InstancePropertyValueIdentity> propertyValues);
    }
}
