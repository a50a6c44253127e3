/*
 * Parses and writes the JSON reply of an affordance request. The base converter handles shared
 * fields such as messages, and this converter adds the "affordances" string array. When messages
 * are present, writing leaves the affordances out.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using static ElvaVio.Common.Throw;

namespace ElvaVio.Planning.Client
{
    [JsonConverter(typeof(AffordanceResponseConverter))]
    public class AffordanceResponse : JsonResponse
    {
        public Collection<string> Affordances { get; } = new Collection<string>();
    }

    public class AffordanceResponseConverter : PlanningJsonResponseConverter<AffordanceResponse>
    {
        private const string AffordancesPropertyName = "affordances";

        protected override bool ReadProperty(ref Utf8JsonReader reader, AffordanceResponse response, string propertyName, JsonSerializerOptions options)
        {
            IfNull(response, nameof(response));
            IfNullOrEmpty(propertyName, nameof(propertyName));

            // The base gets first claim on each property; only names it does not handle reach the
            // affordances check.
            if (base.ReadProperty(ref reader, response, propertyName, options))
            {
                return true;
            }

            if (propertyName == AffordancesPropertyName)
            {
                // The reader sits on the property name; this moves it to the value, which must be
                // an array.
                reader.Read();

                if (reader.TokenType != JsonTokenType.StartArray)
                {
                    throw new JsonException();
                }

                // For {"affordances":["a","b"]} this adds "a" then "b". A JSON null adds null, and
                // a number makes GetString throw.
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    response.Affordances.Add(reader.GetString());
                }
            }

            // True is returned for any name, whether or not it was read here.
            return true;
        }

        protected override void WriteCore(Utf8JsonWriter writer, AffordanceResponse value, JsonSerializerOptions options)
        {
            IfNull(writer, nameof(writer));
            IfNull(value, nameof(value));

            if (value.Messages.Count > 0)
            {
                base.WriteCore(writer, value, options);
                return;
            }
            writer.WriteStartArray(AffordancesPropertyName);
            foreach (var affordance in value.Affordances)
            {
                writer.WriteStringValue(affordance);
            }

            writer.WriteEndArray();
        }
    }
}
