/*
 * Base JSON response type; the attribute makes System.Text.Json use JsonResponseConverter instead
 * of default property mapping, and both constructors forward to Response.
 */
#nullable enable
namespace ElvaVio.Planning.Client
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonResponseConverter))]
    public class JsonResponse : Response
    {
        internal const string SuccessPropertyName = "success";
        internal const string MessagePropertyName = "message";
        internal const string ErrorKey = "json-error";

        public JsonResponse()
        {
        }

        public JsonResponse(bool success)
            : base(success)
        {
        }
    }
}
