/*
 * Converts a log record's details between a JSON object and a string dictionary. Reading turns a
 * JSON null into null and keeps string or null values as they are. Any other value, such as a
 * number or a nested object, is stored as its raw JSON text. Writing always emits an object, which
 * is empty when the dictionary is null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Writes the details of a log record as one JSON object of string properties; null details
    /// are written as an empty object.
    /// </summary>
    internal class DetailsDictionaryJsonConverter : JsonConverter<IDictionary<string, string>>
    {
        public override IDictionary<string, string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException();
            }

            var details = new Dictionary<string, string>();
            // Each loop turn reads one property name, then moves onto its value, and the loop ends
            // at the closing brace; a repeated key keeps its last value.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                string key = reader.GetString();
                reader.Read();
                if (reader.TokenType == JsonTokenType.String || reader.TokenType == JsonTokenType.Null)
                {
                    details[key] = reader.GetString();
                }
                else
                {
                    // ParseValue consumes the whole value and leaves the reader on its last token,
                    // so the next Read reaches the following property; {"n": 5} stores "5".
                    using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                    {
                        details[key] = document.RootElement.GetRawText();
                    }
                }
            }

            return details;
        }

        public override void Write(Utf8JsonWriter writer, IDictionary<string, string> value, JsonSerializerOptions options)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartObject();
            if (value != null)
            {
                foreach (KeyValuePair<string, string> detail in value)
                {
                    writer.WriteString(detail.Key, detail.Value);
                }
            }

            writer.WriteEndObject();
        }
    }
}
