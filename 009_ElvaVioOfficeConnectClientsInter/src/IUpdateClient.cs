/*
 * Host contract for updates: it names the application and update Uri, saves, returns and clears a
 * byte payload, shows plain and yes/no messages, and closes the application.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IUpdateClient
{
    string ApplicationName { get; }

    Uri UpdateLocation { get; }

    void SaveUpdateData(byte[] data);

    byte[] GetUpdateData();

    void ClearUpdateData();

    void DisplayMessage(string message);

    bool DisplayYesNoMessage(string message);

    void CloseApplication();

    void BeforeClose(SimpleCancellationToken cancellationToken);

    string CustomUpdateMessageSegment { get; }

    bool IsMachineInstallation { get; }

    /// <summary>
    /// Nullable, so an implementation can report that it has no interval at all.
    /// </summary>
    int? UpdateCheckInterval { get; }

    bool IsUserAdmin();
}
