using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Client
{
    /// <summary>
    /// This class serves as a provider for access to <see cref="CoordinateActionResult"/>
    /// </summary>
    public class CoordinateActionResultProvider : ICoordinateActionResultProvider
    {
        /// <summary>
        /// Stateless apart from these three readonly fields, so one provider can serve concurrent
        /// requests for the same data instance and connection.
        /// </summary>
        private readonly ICoordinateActionDataAdapterClient coordinateActionClient;
        private readonly DataInstance dataInstance;
        private readonly ConnectionInfo connectionInfo;

        /// <summary>
        /// Creates a new instance of CoordinateActionResultProvider to provide a <see cref="CoordinateActionResult"/>
        /// </summary>
        /// <param name="dataInstance">The reference point of data this provider is about.</param>
        /// <param name="connectionInfo">The connection that was built for us by a factory.</param>
        /// <param name="coordinateActionClient">A client instance from which to request coordinate action results.</param>
        public CoordinateActionResultProvider(DataInstance dataInstance, ConnectionInfo connectionInfo, ICoordinateActionDataAdapterClient coordinateActionClient)
        {
            // All three dependencies are checked here, so the request method never has to test
            // them again.
            this.coordinateActionClient = Throw.IfNull(coordinateActionClient, nameof(coordinateActionClient));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));
            this.connectionInfo = Throw.IfNull(connectionInfo, nameof(connectionInfo));
        }

        /// <summary>
        /// Gets an instance of <see cref="CoordinateActionResult"/>
        /// </summary>
        /// <param name="request">Request for <see cref="CoordinateActionResult"/></param>
        /// <returns>An instance of <see cref="CoordinateActionResult"/></returns>
        public async Task<CoordinateActionResult> GetCoordinateActionResultAsync(CoordinateActionRequest request, CancellationToken cancellationToken)
        {
            // Only the request is checked; a default cancellation token is accepted and passed on
            // unchanged.
            Throw.IfNull(request, nameof(request));

            // The stored data instance and connection are added to every request, so callers
            // cannot target another instance through this provider.
            var result = await coordinateActionClient.GetCoordinateActionResultAsync(request, dataInstance, connectionInfo, cancellationToken).ConfigureAwait(false);

            return result;
        }
    }
}
