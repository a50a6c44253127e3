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
        MostCurrent,

        /// <summary>
        /// Names that ask for the elements already retrieved; each is the same value as CachedOnly.
        /// </summary>
        ElementsFromCache = CachedOnly,
        ResultFromCache = CachedOnly,

        /// <summary>
        /// Names that ask for the elements from the server; each is the same value as MostCurrent.
        /// </summary>
        ForceAndUpdateFromServer = MostCurrent,
        ForceRefreshResult = MostCurrent,

        /// <summary>
        /// Asks the data adapter to bypass its own cache.
        /// </summary>
        InvalidateCache = MostCurrent + 1,
        Standard,
        Basic,
        ServerAndCache,
        IncludeRequirements,
        ExcludeRules,
        Locations,
        ReportElementValues,
    }
}
