#nullable enable
namespace ElvaVio.Planning.Client
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Reads and writes a <see cref="JsonResponse"/>: the success flag and the message are its own;
    /// derived converters create their response type and read and write the other properties.
    /// </summary>
    public class JsonResponseConverter : JsonConverter<JsonResponse>
    {
        public override bool CanConvert(Type typeToConvert) => typeToConvert == typeof(JsonResponse);

        /// <summary>
        /// Creates the response that the properties are read into.
        /// </summary>
        protected virtual JsonResponse CreateResponse() => new JsonResponse();

        public override JsonResponse? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException();
            }

            JsonResponse response = this.CreateResponse();
            // A reply without a success property is taken as successful unless it holds a message.
            response.Success = true;
            bool successRead = false;

            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException();
                }

                string propertyName = reader.GetString()!;
                reader.Read();

                if (propertyName == JsonResponse.SuccessPropertyName)
                {
                    successRead = true;
                }

                if (!this.ReadProperty(ref reader, response, propertyName, options))
                {
                    // Objects and arrays nobody reads are stepped over as a whole.
                    reader.Skip();
                }
            }

            if (!successRead && response.Messages.Count > 0)
            {
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// Reads the value of one property; the reader is on the value. Returns false when the
        /// property is not known, and the value is then skipped.
        /// </summary>
        protected virtual bool ReadProperty(ref Utf8JsonReader reader, JsonResponse response, string propertyName, JsonSerializerOptions options)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            switch (propertyName)
            {
                case JsonResponse.SuccessPropertyName:
                    response.Success = reader.TokenType == JsonTokenType.True;
                    return true;
                case JsonResponse.MessagePropertyName:
                    if (reader.TokenType == JsonTokenType.String)
                    {
                        response.Messages.Add(new Message
                        {
                            MessageType = MessageType.Error,
                            Key = JsonResponse.ErrorKey,
                            Text = reader.GetString(),
                        });
                        return true;
                    }

                    return false;
                default:
                    return false;
            }
        }

        public override void Write(Utf8JsonWriter writer, JsonResponse value, JsonSerializerOptions options)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartObject();
            this.WriteCore(writer, value, options);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the properties of the response inside its object.
        /// </summary>
        protected virtual void WriteCore(Utf8JsonWriter writer, JsonResponse value, JsonSerializerOptions options)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            writer.WriteBoolean(JsonResponse.SuccessPropertyName, value.Success);
            foreach (Message message in value.Messages)
            {
                writer.WriteString(JsonResponse.MessagePropertyName, message.Text);
            }
        }
    }
}
