/*
 * Adjusts outgoing planning-client requests for the financial adapter. Telemetry requests have
 * their path rewritten to end in a telemetry segment, and bearer authentication is always switched
 * on. A fixed header set is built once in the constructor from the credential's user name and is
 * reused for every request.
 */
using System;
using System.Collections.Specialized;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Common;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
    public class FinancialRequestCustomization : ElvaVio.Planning.Client.IRequestCustomization
    {
        private readonly FinancialsTokenCredential credential;


        public string GetUriOverridePath<TResponse>(Request<TResponse> request, Uri requestUri)
            where TResponse : Response
        {
            if (request is TelemetryRequest)
            {
                // On Restcall we need to standarize the base url,
                //   To do that, we made the path + telemetry (any endpoint can be specified, we choose telemetry because for easing the logs finding it)
                var uriBuilder = new UriBuilder(requestUri);
                // A slash is added only when it is missing, so "/api/v1" and "/api/v1/" both
                // become "/api/v1/telemetry", and a bare host whose path is "/" becomes
                // "/telemetry".
                return uriBuilder.Path + (uriBuilder.Path.EndsWith('/') ? string.Empty : "/") + "telemetry";
            }

            // Every request other than a telemetry request gets null.
            return null;
        }

        public string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response
        {
            // Returns null for every request, whatever its type or instance.
            return null;
        }

        public FinancialRequestCustomization(ICredential credential)
        {
            // The "as" cast yields null for any other credential type, which leaves the header
            // collection empty instead of failing.
            this.credential = credential as FinancialsTokenCredential;
            this.EnableBearerAuthentication = true;
            this.CustomHeaders = this.GetCustomHeaders();
        }

        private NameValueCollection GetCustomHeaders()
        {
            var headers = new NameValueCollection();
            if (credential != null)
            {
                headers.Add("X-WD-PRISM-AFFINITY", this.credential.UserName);
            }

            return headers;
        }

        public NameValueCollection CustomHeaders { get; }
        public bool EnableBearerAuthentication { get; }
    }
}
