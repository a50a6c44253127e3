using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows.Configuration;
using Xunit;

namespace ElvaVio.OfficeConnect.Windows.Tests
{
    /// <summary>
    /// The update values the updater keeps under the install key (a subkey of the product's key
    /// when the installation names one).
    /// </summary>
    public class ApplicationRegistryTests
    {
        [Fact]
        public void DeletedUpdateDataIsNotReadAgain()
        {
            ApplicationRegistry.Initialize(ProductIdentity.OfficeConnect, "Tests");
            ApplicationRegistry.SetBinaryValue(ApplicationRegistry.Entry.UpdateData, new byte[] { 1, 2, 3 });

            ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.UpdateData);

            Assert.Null(ApplicationRegistry.GetBinaryValue(ApplicationRegistry.Entry.UpdateData));
        }
    }
}
