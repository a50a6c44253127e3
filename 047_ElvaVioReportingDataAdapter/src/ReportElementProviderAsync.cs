using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Base class of element providers that fetch their elements asynchronously.
    /// </summary>
    public abstract class ReportElementProviderAsync : ReportElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementProviderAsync"/> class.
        /// </summary>
        /// <param name="credential">Credential used to request data.</param>
        /// <param name="connectionInfo">Connection info.</param>
        protected ReportElementProviderAsync(ICredential credential, ConnectionInfo connectionInfo)
            : base(credential, connectionInfo)
        {
        }

        /// <summary>
        /// Returns the element tree of the provided data within the given instance.
        /// </summary>
        /// <param name="dataInstance">The data instance to process.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The element tree.</returns>
        public abstract Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken);

        /// <inheritdoc />
        public sealed override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            return this.GetElementTree(dataInstance, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
