using System;
using System.Collections.Generic;
using ElvaVio.Common;
using Microsoft.Win32;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows.Tests
{
    /// <summary>
    /// The data adapters' settings (ClientInitialization hands the "AdapterSettingsProviderConfiguration"
    /// setting and the seeded values to this factory): each adapter id gets the registry key its
    /// configuration entry names, with the seeded values behind it.
    /// </summary>
    public class DataAdapterSettingsProviderFactoryTests
    {
        private static readonly string KeyPath = "Software\\ElvaVioTests\\" + Guid.NewGuid().ToString("N");

        [Theory]
        [InlineData(1, "from registry")]
        [InlineData(2, "seeded")]
        [InlineData(3, null)]
        [InlineData(4, null)]
        public void EachAdapterIdGetsTheProviderOfItsConfigurationEntry(int adapterId, string expected)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("ServiceUrl", "from registry");
            }

            try
            {
                var seeded = new KeyValuePairEnumerable<string, object>(new[] { new KeyValuePair<string, object>("ServiceUrl", "seeded") });
                var factory = new DataAdapterSettingsProviderFactory("Id=1;Provider=Registry;InitializeData=" + KeyPath + ",Id=2;Provider=Registry,Id=4;Provider=Unknown", seeded);

                ISettingsProvider provider = factory.CreateSettingsProvider(adapterId);

                Assert.Equal(expected, provider?.GetValue("ServiceUrl"));
                Assert.Null(new DataAdapterSettingsProviderFactory(null, seeded).CreateSettingsProvider(adapterId));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(KeyPath);
            }
        }
    }
}
