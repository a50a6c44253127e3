namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Options that say where elements are read from. None is 0, and it is also the default value
    /// of the enum.
    /// </summary>
    public enum GetElementsOption
    {
        None,
        CachedOnly,
        LastRetrieved,
        MostCurrent
    }
}
