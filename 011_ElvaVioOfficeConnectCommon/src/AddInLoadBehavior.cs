namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Defines what event causes the add-in to load.
    /// </summary>
    /// <remarks>
    /// Can be combined with the flags. Two or more modes will cause the add-in to be loaded by default, 
    /// such flags should also be defined: ManualLoadUnloadedAfterFirstLoad and ManualLoadAutomaticStartupAfterFirstLoad.
    /// </remarks>
    public enum AddInLoadBehavior
    {
        /// <summary>
        /// Add-in is not loaded.
        /// </summary>
        Unloaded                                                             = 0,

        /// <summary>
        /// Manually loads the add-in the first time that it is loaded; will automatically start the second time that it is loaded.
        /// </summary>
        ManualLoadUnloadedAfterFirstLoad                                     = 1,

        /// <summary>
        /// Manually loads the add-in the first time that it is loaded; will automatically start every subsequent time that the process is loaded. 
        /// You can run into inconsistent behavior if both OfficeConnect and Capital are manually launched at the same time.
        /// </summary>
        ManualLoadAutomaticStartupAfterFirstLoad                             = 2,

        /// <summary>
        /// Automatically loads and starts (on process startup) this add-in.
        /// </summary>
        AutomaticLoadAtStartup                                               = 3,

        /// <summary>
        /// Manually loads the add-in the first time that it is loaded; will load on demand (combined with LoadOnDemand behavior) every subsequent time that the process is loaded. 
        /// </summary>
        ManualLoadLoadOnDemandAfterFirstLoad                                 = 8,

        /// <summary>
        /// Automatically load on demand.
        /// </summary>
        LoadOnDemand                                                         = 9,

        /// <summary>
        /// Automatically loads this add-in as soon as it is loaded, then loads on demand after that point.
        /// </summary>
        AutomaticLoadLoadOnDemandAfterFirstLoad                              = 16,
    }
}
