namespace ElvaVio.Common
{
    public enum SettingsProviderType
    {
        /// <summary>
        /// None is the default, so an unset provider type never selects the registry by accident.
        /// </summary>
        None = 0,

        //Such as in Windows registry
        Registry = 1
    }
}
