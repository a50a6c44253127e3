namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Planning.Client;
    using System.Collections.Specialized;

    /// <summary>
    /// Request customization for planning requests.
    /// Sets custom headers.
    /// </summary>
    public class PlanningRequestCustomization : IRequestCustomization
    {
        /// <summary>
        /// Add custom headers to the internal <see cref="NameValueCollection"/>.
        /// </summary>
        public NameValueCollection CustomHeaders { get; } = new NameValueCollection();

        public PlanningRequestCustomization()
        {
            this.EnableBearerAuthentication = false;
        }

        public bool EnableBearerAuthentication { get; }

        /// <summary>
        /// Null means no override, so the request keeps its usual path.
        /// </summary>
        public string GetUriOverridePath<TResponse>(Request<TResponse> request, System.Uri requestUri) where TResponse : Response
        {
            if (request is TelemetryRequest)
            {
                return "/api/rest/appmetrics/v1/default/logs";
            }
            else if (request is LogoutRequest)
            {
                return "/api/rest/security/v1/default/ralogout";
            }
            else if (request is ElvaVio.Planning.Client.Hypercube.LockInfoRequest)
            {
                return "/api/rest/data/v1/default/hypercube/locks/query";
            }
            else if (request is ElvaVio.Planning.Client.Hypercube.WriteRequest)
            {
                return "/api/rest/data/v1/default/hypercube";
            }
            else if (request is AffordanceRequest)
            {
                return "/api/rest/users/v1/default/affordances";
            }

            return null;
        }

        public string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response
        {
            // Bug 63839: This is a temporary hack to ensure randomized instances use the correct instance.
            // We need lock info requests that use an instance, and in reports, instance is randomly selected, so ensure that the
            // the appropriate instance code is used.
            if (request is ElvaVio.Planning.Client.Hypercube.LockInfoRequest ||
                request is ElvaVio.Planning.Client.Hypercube.WriteRequest)
            {
                // Both request types must carry the caller's instance code because, in reports,
                // the instance is chosen at random.
                return $"instanceCode={instanceId}";
            }
            else if (request is AffordanceRequest affordanceRequest)
            {
                // The capability name is added without escaping, so it must already be safe to use
                // in a query.
                return $"instanceCode={instanceId}&capability={affordanceRequest.CapabilityName}";
            }

            return null;
        }
    }
}
