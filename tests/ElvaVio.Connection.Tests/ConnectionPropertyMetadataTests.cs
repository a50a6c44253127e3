/*
 * Checks whether the URL properties that two login providers expose for a new connection accept or
 * reject a typed URL. Each case builds the chosen provider over a stub settings source and picks
 * its one URL property by key. It then sets the value, awaits the property's own check, and
 * compares HasErrors with the expected outcome. The stub returns only the values set through its
 * indexer and gives every other name the caller's default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Common;
using Xunit;

namespace ElvaVio.Connection.Tests
{
    public class ConnectionPropertyMetadataTests
    {
        /// <summary>
        /// The URLs the user types into a new connection of the planning source are checked as
        /// its login providers describe them: the host against their domains, the path against
        /// their patterns.
        /// </summary>
        [Theory]
        [InlineData("norlelix", "NorlelixRestApiUrl", "https://wd2-impl-services1.norlelix.com/ccx/api/v1/tenant1", true)]
        [InlineData("norlelix", "NorlelixRestApiUrl", "https://wd2-impl-services1.norlelix.com/tenant1", false)]
        [InlineData("norlelix", "NorlelixAuthorizationUrl", "https://impl.norlelix.com/tenant1/authorize", true)]
        [InlineData("norlelix", "NorlelixAuthorizationUrl", "https://impl.elsewhere.com/tenant1/authorize", false)]
        [InlineData("planning", "PlanningApiUrl", "https://planning.domain-one.example/", true)]
        [InlineData("planning", "PlanningApiUrl", "https://planning.domain-one.example/api/v1", false)]
        [InlineData("planning", "PlanningApiUrl", "not a url", false)]
        public async Task UrlProperty_IsCheckedAgainstTheDomainsAndPathPatternOfItsProvider(string providerId, string propertyKey, string url, bool expectedValid)
        {
            // Only this one setting is supplied; any other name the providers look up falls
            // through GetValueInternal to its default value.
            var settings = new TestSettingsProvider { ["PerformStandardUrlTest"] = "false" };
            // Any id other than "norlelix" builds the planning provider; the cast gives both
            // branches of the conditional the common LoginProvider type.
            LoginProvider provider = providerId == "norlelix" ? new NorlelixLoginProvider(settings) : (LoginProvider)new PlanningLoginProvider(settings);
            // Single throws when the provider exposes no URL property with this key, or more than
            // one, so a renamed key fails the case instead of passing unchecked.
            var property = provider.GetConnectionPropertyMetadata().OfType<UrlConnectionPropertyMetadata>().Single(p => p.PropertyKey == propertyKey);

            property.Value = url;
            // HasErrors is read only after the asynchronous check completes. Reading it earlier
            // would see the state before validation.
            await property.CheckForErrors();

            // Valid means no errors. For example, "not a url" expects false, so the check must
            // have set HasErrors to true.
            Assert.Equal(expectedValid, !property.HasErrors);
        }

        /// <summary>
        /// Stub settings source: names set through the indexer return their string, and unset names
        /// return the default passed in.
        /// </summary>
        private sealed class TestSettingsProvider : SettingsProvider
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            /// <summary>
            /// Write-only indexer; setting the same name again overwrites the earlier value.
            /// </summary>
            public string this[string name]
            {
                set => this.values[name] = value;
            }

            protected override object GetValueInternal(string valueName, object defaultValue)
            {
                return this.values.TryGetValue(valueName, out string value) ? value : defaultValue;
            }
        }
    }
}
