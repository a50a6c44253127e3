/*
 * Creates a reader and a writer for the per-user settings file, both aimed at user.config with the
 * root element settings in the roaming product data folder.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using ElvaVio.Common;
    using System.IO;

    public static class PersistedSettingsFactory
    {
        /// <summary>
        /// Recomputed on each access; reading ApplicationDataFolder creates that folder if it is
        /// missing.
        /// </summary>
        private static string DefaultUserSettingsFilePath => Path.Combine(ProductInfo.ApplicationDataFolder, DefaultUserSettingsXmlFileName);

        private const string DefaultXmlRootName = "settings";
        private const string DefaultUserSettingsXmlFileName = "user.config";

        public static IPersistedSettingsProvider CreateUserXmlSettingsProvider()
        {
            return new XmlFileSettingsProvider(DefaultUserSettingsFilePath, DefaultXmlRootName);
        }

        public static IPersistedSettingsWriter CreateUserXmlSettingsWriter()
        {
            return new XmlFileSettingsWriter(DefaultUserSettingsFilePath, DefaultXmlRootName);
        }
    }
}
