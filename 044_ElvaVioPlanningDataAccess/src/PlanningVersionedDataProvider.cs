using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents a differential version of the <see cref="PlanningDataProvider"/> class.
    /// </summary>
    public class PlanningVersionedDataProvider : PlanningDataProvider
    {
        /// <summary>
        /// A single shared request. Its UniqueName is also the file name under which the version is
        /// stored in the caches.
        /// </summary>
        private readonly ModelVersionRequest versionRequest = new ModelVersionRequest();

        /// <summary>
        /// Set once, when the source list is built. It is null when the version fetch failed or the
        /// main source returned nothing, and then nothing is written on completion.
        /// </summary>
        private ModelVersionResponse mainDataSourceVersionResponse;

        private IDataSource mainDataSource;

        /// <summary>
        /// Registers the specified <paramref name="dataSource"/> with the internal list of sources which could be used to serve requests.
        /// </summary>
        /// <param name="dataSource">An instance of <see cref="IDataSource"/> that needs to be registered.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataSource"/> cannot be null.</exception>
        /// <exception cref="InvalidOperationException">A main data source has already been registered.</exception>
        public override void RegisterDataSource(IDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            // The base call runs first, so a registration after the first submit fails there
            // before any main-source tracking.
            base.RegisterDataSource(dataSource);
            if (dataSource.SourceType == DataSourceType.Main)
            {
                if (mainDataSource == null)
                {
                    mainDataSource = dataSource;
                }
                else
                {
                    throw new InvalidOperationException("A main data source has already been registered.");
                }
            }
        }

        /// <summary>
        /// Gets the most up to date version by querying the main data source. May be null if the main data source is 
        /// unreachable.
        /// </summary>
        /// <returns>The version.</returns>
        public string MostCurrentVersion { get; private set; }

        /// <summary>
        /// This method is called when responses have been retrieved, and is where managed cache  
        /// file clearing would take place.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The task that represents the asynchronous operation.</returns>
        internal async Task OnDataRetrievalComplete(CancellationToken cancellationToken)
        {
            if (mainDataSourceVersionResponse != null)
            {
                await CacheResponse(mainDataSourceVersionResponse, versionRequest.UniqueName, cancellationToken)
                            .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the list of data sources to be used.
        /// </summary>
        /// <returns>A list of data sources.</returns>
        protected override IEnumerable<IDataSource> GetDataSources()
        {
            // Try to retrieve and maintain version response regardless of whether or not response is served.
            MostCurrentVersion = null;
            // Errors with message key "show-message" or "500" propagate out of the first submit.
            // Any other PlanningClientException is logged and leaves the version null.
            try
            {
                this.mainDataSourceVersionResponse = GetVersion(mainDataSource);
                MostCurrentVersion = mainDataSourceVersionResponse?.Output?.ModelVersion?.CurrentVersion;
            }
            catch (PlanningClientException ex) when (ex.MessageKey != "show-message" && ex.MessageKey != "500")
            {
                Logger.LogException(ex, "Unable to retrieve model version from the main data source.");
            }

            List<IDataSource> serviceableDataSources = new List<IDataSource>();
            // A null or blank version means the caches cannot be validated.
            bool shouldUseManagedCache = !string.IsNullOrWhiteSpace(MostCurrentVersion);
            foreach (IDataSource dataSource in RegisteredSources)
            {
                // The main source is always kept. Temporary sources are kept as a fallback only
                // when no current version is known.
                if (dataSource.SourceType == DataSourceType.Main ||
                    (!shouldUseManagedCache && dataSource.SourceType == DataSourceType.Temporary))
                {
                    serviceableDataSources.Add(dataSource);
                    continue;
                }

                if (shouldUseManagedCache)
                {
                    // With a known version, every non-main source, Temporary included, is kept
                    // only if its stored version matches the main one ordinally. A missing version
                    // file excludes it. Without a version, sources of type None are dropped.
                    ModelVersionResponse versionResponse = GetVersion(dataSource);
                    if (versionResponse?.Output?.ModelVersion?.CurrentVersion?.Equals(MostCurrentVersion, StringComparison.Ordinal) == true)
                    {
                        serviceableDataSources.Add(dataSource);
                    }
                }
            }

            // Registration order is kept, so a matching cache registered before the main source is
            // asked first.
            return serviceableDataSources;
        }

        private ModelVersionResponse GetVersion(IDataSource dataSource) => dataSource.GetResponse<ModelVersionResponse, ModelVersionRequest>(versionRequest);
    }
}
