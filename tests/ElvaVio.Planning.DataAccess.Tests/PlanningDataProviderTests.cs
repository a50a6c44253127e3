/*
 * Tests PlanningDataProvider and PlanningVersionedDataProvider built from registered caches and
 * sources: an XmlDataSource over an XmlCache in a temporary folder of each test, and a
 * PlanningClientDataSource calling the shared PlanningServiceProcess. One test caches a live
 * response and reads it back with a provider that has only the cache folder; two check that the
 * versioned provider takes cached versions only when the cached model version matches the
 * service's current one; one registers a cache while another is still writing. Dispose deletes the
 * folder after each test.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using Xunit;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.DataAccess.Tests
{
    /// <summary>
    /// The layered provider in front of the service: its sources in order, the XML caches it
    /// writes, and the versioned provider's check of a cache against the service's model version.
    /// </summary>
    public sealed class PlanningDataProviderTests : IClassFixture<PlanningServiceProcess>, IDisposable
    {
        private readonly PlanningServiceProcess service;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; within one
        /// test every NewCache shares it, which the first test relies on for the offline provider
        /// to see what the live one cached.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "planning-cache-" + Guid.NewGuid().ToString("N"));
        private readonly ICredential credential = new UserCredential("planner@example.test", "plan-2025");

        public PlanningDataProviderTests(PlanningServiceProcess service)
        {
            this.service = service;
        }

        public void Dispose()
        {
            if (Directory.Exists(this.root))
            {
                Directory.Delete(this.root, true);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task AResponseSubmittedForCachingServesALaterProviderWithoutTheService(bool cacheResponse)
        {
            XmlCache cache = this.NewCache();
            var provider = new PlanningDataProvider();
            provider.RegisterDataCache(cache);
            provider.RegisterDataSource(new XmlDataSource(cache, false));
            // The folder is still empty here, so the answer has to come from the service source
            // registered after the cache source.
            provider.RegisterDataSource(this.ServiceSource());

            VersionResponse live = await provider.SubmitAsync(new VersionRequest(), CancellationToken.None, cacheResponse);

            var offline = new PlanningDataProvider();
            offline.RegisterDataSource(new XmlDataSource(this.NewCache(), false));
            VersionResponse cached = await offline.SubmitAsync(new VersionRequest(), CancellationToken.None);
            Assert.Equal(new[] { "Actuals", "Plans" }, live.Output.Versions.Select(v => v.Name));
            // With cacheResponse false, cached is null and both ?. expressions give null, matching
            // the expected null.
            Assert.Equal(cacheResponse ? new[] { "Actuals", "Plans" } : null, cached?.Output.Versions.Select(v => v.Name));
            Assert.Equal(cacheResponse ? "Budget 2026" : null, cached?.Output.Versions[1].Versions[0].Name);
        }

        [Theory]
        [InlineData(true, "Cached")]
        [InlineData(false, "Actuals")]
        public async Task TheVersionedProviderAsksACacheOnlyWhenItHoldsTheServicesModelVersion(bool sameModelVersion, string firstVersion)
        {
            ModelVersionResponse current = await new PlanningClientDataSource(this.service.ApiUrl, this.credential, new Customization(), new HttpClientFactory())
                .GetResponseAsync<ModelVersionResponse, ModelVersionRequest>(new ModelVersionRequest(), CancellationToken.None);
            string modelVersion = current.Output.ModelVersion.CurrentVersion;
            XmlCache cache = this.NewCache();
            // Stores a model version equal to the service's, or that text with 9 appended so it
            // differs, next to a cached version list whose only entry is named Cached.
            cache.CacheResponse(new ModelVersionResponse { Output = new ModelVersionOutput { ModelVersion = new ModelVersion { CurrentVersion = sameModelVersion ? modelVersion : modelVersion + "9" } } }, new ModelVersionRequest().UniqueName);
            var stored = new VersionResponse { Success = true, Output = new VersionOutput() };
            stored.Output.Versions.Add(new Version { Id = "99", Name = "Cached" });
            cache.CacheResponse(stored, new VersionRequest().UniqueName);

            var provider = new PlanningVersionedDataProvider();
            provider.RegisterDataSource(new XmlDataSource(cache, false));
            provider.RegisterDataSource(this.ServiceSource());
            VersionResponse response = await provider.SubmitAsync(new VersionRequest(), CancellationToken.None);

            // In both rows MostCurrentVersion ends as the service's value, even when the cache
            // held a different one.
            Assert.Equal(modelVersion, provider.MostCurrentVersion);
            // A match lets the cached list answer (Cached); a mismatch sends the request on to the
            // service (Actuals).
            Assert.Equal(firstVersion, response.Output.Versions[0].Name);
        }

        [Fact]
        public async Task TheVersionedProviderSkipsACacheWhoseModelVersionHasNoCurrentVersion()
        {
            XmlCache cache = this.NewCache();
            cache.CacheResponse(new ModelVersionResponse { Output = new ModelVersionOutput { ModelVersion = new ModelVersion() } }, new ModelVersionRequest().UniqueName);
            var stored = new VersionResponse { Success = true, Output = new VersionOutput() };
            stored.Output.Versions.Add(new Version { Id = "99", Name = "Cached" });
            cache.CacheResponse(stored, new VersionRequest().UniqueName);

            var provider = new PlanningVersionedDataProvider();
            provider.RegisterDataSource(new XmlDataSource(cache, false));
            provider.RegisterDataSource(this.ServiceSource());
            VersionResponse response = await provider.SubmitAsync(new VersionRequest(), CancellationToken.None);

            Assert.Equal("Actuals", response.Output.Versions[0].Name);
        }

        [Fact]
        public async Task ACacheRegisteredWhileAResponseIsBeingCachedLeavesTheSubmitWhole()
        {
            XmlCache stored = this.NewCache();
            stored.CacheResponse(new VersionResponse { Success = true, Output = new VersionOutput() }, new VersionRequest().UniqueName);
            // RunContinuationsAsynchronously keeps release.SetResult from running the provider's
            // continuation inline inside the test's own call.
            var release = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var first = new PausingCache(release.Task);
            var provider = new PlanningDataProvider();
            provider.RegisterDataCache(first);
            provider.RegisterDataSource(new XmlDataSource(stored, false));

            // No caching flag is passed; the test still waits below for the provider to call
            // CacheResponseAsync on first.
            Task<VersionResponse> submit = provider.SubmitAsync(new VersionRequest(), CancellationToken.None);
            // Completes once first.CacheResponseAsync has been entered; that call then stays
            // pending on release, so the submit is held inside its caching step.
            await first.Reached.Task;
            // Registering here changes the provider's caches while the submit is still paused on
            // first.
            provider.RegisterDataCache(new PausingCache(Task.FromResult(true)));
            release.SetResult(true);

            Assert.True((await submit).Success);
        }

        /// <summary>
        /// Every cache gets the same folder, credential, instance name and other arguments, so
        /// caches made within one test share their files.
        /// </summary>
        private XmlCache NewCache() => new XmlCache(this.root, this.credential, "DEMO", new string[] { null }, 8);

        /// <summary>
        /// Same six-argument form as the client test's service client, against the fixture's
        /// ApiUrl.
        /// </summary>
        private PlanningClientDataSource ServiceSource() => new PlanningClientDataSource(this.service.ApiUrl, this.credential, new Customization(), 0, new InstanceInfo("DEMO"), new HttpClientFactory());

        private sealed class PausingCache : IDataCache
        {
            private readonly Task<bool> release;

            public PausingCache(Task<bool> release)
            {
                this.release = release;
            }

            /// <summary>
            /// TaskCompletionSource.SetResult throws on a second call, so each PausingCache accepts
            /// only one CacheResponseAsync.
            /// </summary>
            public TaskCompletionSource<bool> Reached { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public bool SupportsAsync => true;

            public Task<bool> CacheResponseAsync(Response response, string uniqueName, CancellationToken cancellationToken)
            {
                this.Reached.SetResult(true);
                return this.release;
            }

            /// <summary>
            /// The synchronous path stores nothing and reports true at once.
            /// </summary>
            public bool CacheResponse(Response response, string uniqueName) => true;

            public void Clear()
            {
            }
        }

        private sealed class Customization : IRequestCustomization
        {
            public NameValueCollection CustomHeaders { get; } = new NameValueCollection();

            public bool EnableBearerAuthentication => false;

            public string GetUriOverridePath<TResponse>(Request<TResponse> request, Uri requestUri) where TResponse : Response => null;

            public string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response => null;
        }
    }
}
