/*
 * Holds a string key; const values are compiled into every caller.
 */
namespace ElvaVio.OfficeConnect.Reporting.Common;

public static class ServiceCollectionKeys
{
    public const string UserPersistedSettingsKey = "userPersistedSettings";
}
