/*
 * Adds read-write settings to ISettingsClient: browser sizes, last connection Guid, last login
 * provider id and a tenant-selection-at-login flag.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface ISharedSettingsClient : ISettingsClient
{
    WebBrowserSizeCollection BrowserSizes { get; set; }

    Guid LastConnectionId { get; set; }

    string LastLoginProviderId { get; set; }

    bool AllowTenantSelectionAtLogin { get; set; }
}
