using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Collects the element trees of a data adapter's element providers into one
    /// <see cref="ReportElementResult"/>.
    /// </summary>
    public abstract class ReportElementAggregator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementAggregator"/> class.
        /// </summary>
        /// <param name="credential">Credential used to request data.</param>
        /// <param name="connectionInfo">Connection info.</param>
        protected ReportElementAggregator(ICredential credential, ConnectionInfo connectionInfo)
        {
            this.Credential = credential;
            this.ConnectionInfo = connectionInfo;
        }

        /// <summary>
        /// Gets the credential used to request data.
        /// </summary>
        protected ICredential Credential { get; }

        /// <summary>
        /// Gets the connection info.
        /// </summary>
        protected ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets the providers whose trees make up the result.
        /// </summary>
        protected abstract IEnumerable<ReportElementProvider> ElementProviders { get; }

        /// <summary>
        /// Gets the version of the elements, or <see langword="null"/> when the source has none.
        /// </summary>
        protected virtual Identity ElementsVersion => null;

        /// <summary>
        /// Gets a value indicating whether the providers must run one after the other.
        /// </summary>
        protected virtual bool DisableParallelProviderProcessing => false;

        /// <summary>
        /// Gets the elements of the given instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The element result.</returns>
        public ReportElementResult GetElements(DataInstance dataInstance)
        {
            return this.GetElementsAsync(dataInstance, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the elements of the given instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The element result.</returns>
        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // Trees are added in the providers' sort order, whatever order they finish in.
            var providers = this.ElementProviders.OrderBy(p => p.SortOrder).ToList();
            var trees = new ReportElementNode[providers.Count];

            if (this.DisableParallelProviderProcessing)
            {
                for (int i = 0; i < providers.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    trees[i] = await GetElementTreeAsync(providers[i], dataInstance, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                var tasks = providers.Select(p => Task.Run(() => GetElementTreeAsync(p, dataInstance, cancellationToken), cancellationToken)).ToArray();
                trees = await Task.WhenAll(tasks).ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();

            var result = new ReportElementResult();
            foreach (var tree in trees.Where(t => t != null))
            {
                result.AddElementTree(tree);
            }

            foreach (var provider in providers)
            {
                result.AddMessages(provider.Messages);
            }

            result.ElementsVersion = this.ElementsVersion;
            result.SetComplete();

            return result;
        }

        private static Task<ReportElementNode> GetElementTreeAsync(ReportElementProvider provider, DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (provider is ReportElementProviderAsync asyncProvider)
            {
                return asyncProvider.GetElementTree(dataInstance, cancellationToken);
            }

            return Task.FromResult(provider.GetElementTree(dataInstance));
        }
    }
}
