/*
 * Describes a GET request for the affordances of a capability. Its JSON reply is parsed by
 * AffordanceResponseConverter through this class's shared serializer options. Unless a name is
 * given, the capability is "OFFICECONNECT".
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using static ElvaVio.Common.Throw;

namespace ElvaVio.Planning.Client
{
    public class AffordanceRequest : JsonRequest<AffordanceResponse>
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions(JsonSerialization.CommonOptions)
        {
            Converters = { new AffordanceResponseConverter() }
        };

        [JsonConstructor]
        public AffordanceRequest(string capabilityName)
        {
            CapabilityName = IfNullOrEmpty(capabilityName, nameof(capabilityName));
        }

        public AffordanceRequest()
        {
        }

        public override JsonSerializerOptions JsonSerializerOptions => options;

        protected override string HttpMethod { get; set; } = "GET";

        /// <summary>
        /// JsonIgnore keeps it out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string CapabilityName { get; } = Constants.OfficeConnectCallerName.ToUpperInvariant();

        /// <summary>
        /// True for any status except 401 and 403, so only those error replies skip
        /// deserialization; a null response also yields true.
        /// </summary>
        protected override bool ShouldDeserializeNonSuccessfulHttpResponse(HttpResponseMessage httpResponse)
        {
            return httpResponse?.StatusCode != HttpStatusCode.Unauthorized
                && httpResponse?.StatusCode != HttpStatusCode.Forbidden;
        }
    }
}
