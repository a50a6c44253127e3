/*
 * Exposes the current data instance from one of two sources, chosen by which constructor is used:
 * a state provider that can also replace the instance, or a provider that only reports the current
 * one. GetDataInstanceAsync prefers the state provider's instance, falls back to the
 * current-instance provider, and returns an already completed task.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class CurrentDataInstanceClient : IDataInstanceClient
  {
    private readonly IDataInstanceStateProvider provider;
    private readonly ICurrentInstanceProvider currentInstanceProvider;


    public CurrentDataInstanceClient(IDataInstanceStateProvider provider)
    {
      this.provider = Throw.IfNull(provider, nameof(provider));
    }

    public CurrentDataInstanceClient(ICurrentInstanceProvider provider)
    {
      currentInstanceProvider = Throw.IfNull(provider, nameof(provider));
    }

    public bool HasData => provider.HasData;

    /// <summary>
    /// This is false whenever the state provider is absent, even if the current-instance provider
    /// has an instance.
    /// </summary>
    public bool HasActiveInstance => provider?.DataInstance != null;

    public Task<DataInstance> GetDataInstanceAsync()
    {
      return Task.FromResult(provider?.DataInstance ?? currentInstanceProvider?.CurrentInstance);
    }

    public void SetNewInstance(DataInstance newInstance, IEnumerable<InstancePropertyValueIdentity> propertyValues)
    {
      provider.SetNewInstance(newInstance, propertyValues);
    }
  }
}
