/*
 * Tracks a width and height for each Uri, with operations to update, read, clear and complete
 * tracking.
 */
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IWebBrowserSizeTracker
{
    void ClearSize(Uri url);

    void CompleteTracking();

    (double Width, double Height) GetSize(Uri url);

    void UpdateSize(Uri url, double width, double height);
}
