namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Net.Http;
    using Connection;
    using Planning.Client;
    using Planning.DataAccess;

    /// <summary>
    /// Builds planning data providers whose data sources and caches are registered in a fixed
    /// order: any XML caches first, the live planning client last.
    /// </summary>
    internal class PlanningDataProviderFactory : IPlanningDataProviderFactory
    {
        private readonly ConnectionInfo connectionInfo;
        private readonly AdapterSettings adapterSettings;
        private readonly bool isCachingEnabled;
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataProviderFactory"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="httpClientFactory">The HTTP client factory.</param>
        public PlanningDataProviderFactory(ConnectionInfo connectionInfo, IHttpClientFactory httpClientFactory, AdapterSettings adapterSettings)
        {
            this.connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
            this.adapterSettings = adapterSettings ?? throw new ArgumentNullException(nameof(adapterSettings));
            // Caching is read once at construction; later changes to the settings do not affect
            // this factory.
            this.isCachingEnabled = this.adapterSettings.EnableElementCaching;
            // Unlike the other dependencies, the HTTP client factory is not checked for null.
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Creates the planning provider with the given credential.
        /// </summary>
        /// <param name="credential">The credential used for authentication in the planning application.</param>
        /// <param name="requestCustomization">The user preference. e.g. locale, decimal separator.</param>
        /// <param name="instanceInfo">The instance into which the request is to be send.</param>
        /// <returns>
        /// The <see cref="PlanningDataProvider" />.
        /// </returns>
        public IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, InstanceInfo instanceInfo, PlanningRequestType requestType)
        {
            // Plain overload: response not cached, non-versioned, and no cache registered as a
            // source.
            return CreateDataProvider(credential, requestCustomization, false, false, false, instanceInfo, requestType);
        }

        /// <summary>
        /// Creates the planning provider with the given credential.
        /// </summary>
        /// <param name="credential">The credential used for authentication in the planning application.</param>
        /// <param name="requestCustomization">The user preference. e.g. locale, decimal separator.</param>
        /// <param name="cacheResponse">if set to <c>true</c> to specify if the response has to be cached.</param>
        /// <param name="useVersionedProvider">if set to <c>true</c> to specify whether the versioned provider should be used instead of the default provider.</param>
        /// <param name="instanceInfo">The instance into which the request is to be send.</param>
        /// <returns>
        /// The <see cref="PlanningDataProvider" />.
        /// </returns>
        public IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, bool cacheResponse, bool useVersionedProvider, InstanceInfo instanceInfo)
        {
            // Caches the response on request and registers the persistent cache as a source
            // whenever a versioned provider is used.
            return CreateDataProvider(credential, requestCustomization, cacheResponse, useVersionedProvider, true, instanceInfo, PlanningRequestType.Default);
        }

        /// <summary>
        /// Creates the planning provider with the given credential.
        /// </summary>
        /// <param name="credential">The credential used for authentication in the planning application.</param>
        /// <param name="requestCustomization">The user preference. e.g. locale, decimal separator.</param>
        /// <param name="useVersionedProvider">if set to <c>true</c> to specify whether the versioned provider should be used instead of the default provider.</param>
        /// <param name="instanceInfo">The instance into which the request is to be send.</param>
        /// <returns>
        /// The <see cref="PlanningDataProvider" />.
        /// </returns>
        public IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, bool useVersionedProvider, InstanceInfo instanceInfo)
        {
            // Always caches the response but registers the persistent cache as a source only when
            // the settings enable the XML data source.
            return CreateDataProvider(credential, requestCustomization, true, useVersionedProvider, false, instanceInfo, PlanningRequestType.Default);
        }

        /// <summary>
        /// Provider backed only by the persistent XML cache, with no planning client, so it never
        /// reaches the service.
        /// </summary>
        public IPlanningDataProvider CreateCacheProvider(ICredential credential, InstanceInfo instanceInfo)
        {
            var provider = new PlanningDataProvider();
            AddCache(provider, credential, instanceInfo, false, true);
            return provider;
        }

        private PlanningDataProvider CreateDataProvider(ICredential credential, IRequestCustomization requestCustomization, bool cacheResponse, bool useVersionedProvider, bool addCacheAsSource, InstanceInfo instanceInfo, PlanningRequestType requestType)
        {
            // The versioned provider is used only when requested and the XML data source setting
            // is off.
            PlanningDataProvider provider = GetPlanningDataProvider(useVersionedProvider);
            
            // Add XML data cache/source

            if (isCachingEnabled)
            {
                // A blank or null instance code means the default XML cache; response caching
                // applies only to named instances.
                var hasDefaultXmlCache = string.IsNullOrWhiteSpace(instanceInfo?.InstanceCode);
                if (cacheResponse && !hasDefaultXmlCache)
                {

                    // A temporary cache is added only for a non-versioned provider with an
                    // effective date id.
                    if ((!string.IsNullOrWhiteSpace(instanceInfo?.EffectiveDateId)) && !useVersionedProvider)
                    {
                        // In case we are caching a Versioned provider then we skip the normal temporary cache.
                        // This is because we dont want the versioned data to be overwritten by the non-versioned data when provider tries to look into its caches.
                        // We are making it so that given a certain set up by the standard adapter, we will only ever look into: 
                        // A) Temporary version cache  - if we are using Versioned data provider
                        // B) Temporary normal cache  - if we are using Normal, non-versioned provider
                        AddCache(provider, credential, instanceInfo, true, addCacheAsSource);
                    }
                    // The persistent cache is always registered for caching here; it also serves
                    // as a source when the XML data source is on, or for versioned providers
                    // called through the caching overload.
                    AddCache(provider, credential, instanceInfo, false, adapterSettings.EnableXmlDataSource || (useVersionedProvider && addCacheAsSource));
                }
                else if (requestType == PlanningRequestType.Instance && hasDefaultXmlCache && adapterSettings.EnableInstanceXmlDataSource)
                {
                    provider.RegisterDataSource(new XmlDataSource(XmlCacheManager.CacheRootFolder));
                }
            }

            // Registered last, after any XML sources, so those come before the live service in
            // registration order.
            provider.RegisterDataSource(new PlanningClientDataSource(connectionInfo.DataSourceUri, credential, requestCustomization, adapterSettings.RequestTimeoutOverride, instanceInfo, httpClientFactory));

            return provider;
        }

        private static void AddCache(PlanningDataProvider provider, ICredential credential, InstanceInfo instanceInfo, bool isTemporary, bool addAsSource)
        {
            var instanceId = instanceInfo?.InstanceCode;
            // Wrapped in a one-item array even when null, so caches are keyed by one effective
            // date id that may be null.
            var effectiveDateId = new[] { instanceInfo?.EffectiveDateId };
            var cache = isTemporary ? XmlCacheManager.GetTemporaryCache(credential, instanceId, effectiveDateId) : XmlCacheManager.GetCache(credential, instanceId, effectiveDateId);
            // Always registered as a data cache; the flag only decides whether it is also a data
            // source.
            provider.RegisterDataCache(cache);
            if (addAsSource)
            {
                provider.RegisterDataSource(new XmlDataSource(cache, isTemporary));
            }
        }

        private PlanningDataProvider GetPlanningDataProvider(bool useVersionedProvider)
        {
            return useVersionedProvider && !this.adapterSettings.EnableXmlDataSource
                ? new PlanningVersionedDataProvider()
                : new PlanningDataProvider();
        }
    }
}
