/*
 * Contract for a component that returns an ApplicationInfo object on demand.
 */
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IApplicationInfoProvider
{
    ApplicationInfo GetApplicationInfo();
}
