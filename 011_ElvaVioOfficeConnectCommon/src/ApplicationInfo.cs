// ElvaVio.OfficeConnect.Common.ApplicationInfo

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Init-only description of the running application. ApplicationInfoExtensions turns its non-empty
/// values into named logging properties.
/// </summary>
public class ApplicationInfo
{
    public string Version { get; init; }

    public string Platform { get; init; }

    public string ApplicationName { get; init; }

    public string UserAgent { get; init; }
}
