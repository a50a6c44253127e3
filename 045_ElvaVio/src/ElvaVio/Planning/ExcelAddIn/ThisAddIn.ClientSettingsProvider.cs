/*
 * Settings provider that reads client settings from one fixed registry path through
 * RegistryAccess.
 */
using ElvaVio.Common.Windows;

namespace ElvaVio.Planning.ExcelAddIn
{
    class ClientSettingsProvider : RegistrySettingsProvider
    {
        public ClientSettingsProvider()
            : base(new string[] { @"SOFTWARE\ElvaVio" }, new RegistryAccess())
        { }
    }
}
