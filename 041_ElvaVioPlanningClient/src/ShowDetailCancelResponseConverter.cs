using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// This reads only the success flag from a cancel reply and ignores every other property.
    /// </summary>
    internal class ShowDetailCancelResponseConverter : JsonConverter<ShowDetailResponse>
    {
        public override ShowDetailResponse Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var response = new ShowDetailResponse();
            response.Messages = null;
            // This assignment is overwritten below. The result depends only on the JSON value.
            response.Success = true; //in current model api implementation there is neve response.Success=false 
            var _json = JsonSerializer.Deserialize<JsonObject>(ref reader, options);

            //so new logic is to take into account only when cancelled true sent by IG
            var success = _json["success"]?.GetValue<bool>();
            // A missing or null "success" counts as false. A non-boolean value makes GetValue
            // throw. For example, {"success":true} gives true and {} gives false.
            response.Success = success.HasValue && success.Value == true;

            return response;
        }
     

        //this is not used (just override not used; this case is short circuit'ed)
        public override void Write(Utf8JsonWriter writer, ShowDetailResponse value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
