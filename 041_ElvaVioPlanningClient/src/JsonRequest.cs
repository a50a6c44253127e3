/*
 * Base for JSON requests: the request object serializes itself with System.Text.Json, and the
 * response stream is deserialized into TResponse. Properties marked JsonIgnore stay out of the
 * body.
 */
#nullable enable
namespace ElvaVio.Planning.Client
{
    using System;
    using System.IO;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class JsonRequest<TResponse> : Request<TResponse>
        where TResponse : JsonResponse
    {
        [JsonIgnore]
        public virtual JsonSerializerOptions JsonSerializerOptions { get; } = JsonSerialization.DefaultJsonSerializerOptions;

        protected override string? InternalMethodName => null;

        protected override string? RequestContentType => "application/json";

        /// <summary>
        /// Gets a value indicating whether the invocation of the method potentially could be long-running.
        /// </summary>
        [JsonIgnore]
        public override bool IsPotentiallyLongRunning { get; }

        [JsonIgnore]
        public override string MethodName { get; set; }

        [JsonIgnore]
        protected override bool? OverrideSubmitCredentialInHeader => true;

        /// <summary>
        /// Blocks on the async path, so a failure surfaces wrapped in an AggregateException.
        /// </summary>
        protected override TResponse DeserializeResponse(Stream stream)
        {
            return this.DeserializeResponseAsync(stream, CancellationToken.None).Result;
        }

        protected override async Task<TResponse> DeserializeResponseAsync(
            Stream stream,
            CancellationToken cancellationToken)
        {
            try
            {
                TResponse response =
                    await JsonSerializer
                        .DeserializeAsync<TResponse>(
                            stream,
                            this.JsonSerializerOptions,
                            cancellationToken)
                        .ConfigureAwait(false);

                return response;
            }
            catch (JsonException ex)
            {
                // Only JsonException becomes ApiClientException, with the target type name in the
                // message; cancellation and stream errors pass through unchanged.
                throw new ApiClientException(
                    "Failed to deserialize JSON response for type " + typeof(TResponse).Name + ".",
                    ex);
            }
        }

        /// <summary>
        /// Serializes this object, not the request argument, using its runtime type so
        /// derived-class properties are included. Disposing the writer flushes the JSON to the
        /// stream.
        /// </summary>
        protected override void SerializeRequest(Stream stream, Request<TResponse> request)
        {
            using var jsonWriter = new Utf8JsonWriter(stream);
            JsonSerializer.Serialize(jsonWriter, this, this.GetType(), this.JsonSerializerOptions);
        }

        /// <summary>
        /// Makes no checks; derived requests can override this method.
        /// </summary>
        public override void Validate()
        {
        }
    }
}
