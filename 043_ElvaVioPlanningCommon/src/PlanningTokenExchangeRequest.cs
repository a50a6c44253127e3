using System;
using System.Text.Json;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Norlelix token exchange api
    /// </summary>
    public class PlanningTokenExchangeRequest : NorlelixWebRequest<NorlelixTokenApiData>
    {
        /// <inheritdoc />
        protected override string ApiName { get; } = "elvaVioAocToken";

        /// <inheritdoc />
        protected override string ApiPath => "planning/";

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningTokenExchangeRequest"/> class.
        /// </summary>
        /// <param name="baseApiUrl">The base URI for all Norlelix API requests (e.g., tenant-specific REST API endpoint base).</param>
        /// <param name="provider">Norlelix API data provider</param>
        public PlanningTokenExchangeRequest(Uri baseApiUrl, INorlelixApiDataProvider<NorlelixTokenApiData> provider)
            : base(baseApiUrl, provider)
        {
        }
    }
}
