/*
 * JSON converter for LockDetails. Reading skips tokens until the first object start and
 * deserializes that object. Writing wraps the code and description in an object whose single
 * property is named by the code itself.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client.Hypercube;

public class LockDetailsConverter : System.Text.Json.Serialization.JsonConverter<LockDetails>
{
    public override LockDetails? Read(
        ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        LockDetails? lockDetails = null;

        while (reader.Read())
        {
            if (reader.TokenType == System.Text.Json.JsonTokenType.StartObject)
            {
                // Deserialize is called without the options passed in, so the nested object is
                // read with default serializer settings.
                lockDetails = System.Text.Json.JsonSerializer.Deserialize<LockDetails>(ref reader);
                // Moves the reader one token past the object's closing brace before the loop ends.
                reader.Read();
                break;
            }
        }

        // Stays null if the input ends before any object start is found.
        return lockDetails;
    }

    public override void Write(System.Text.Json.Utf8JsonWriter writer, LockDetails value, System.Text.Json.JsonSerializerOptions options)
    {
        ElvaVio.Common.Throw.IfNull(writer, nameof(writer));

        if (value is null)
        {
            return;
        }

        writer.WriteStartObject();
        // For example, Code X with Description D is written as
        // {"X":{"code":"X","description":"D"}}.
        writer.WritePropertyName(value.Code);
        writer.WriteRawValue(
            new JsonObject
            {
                { "code", value.Code },
                { "description", value.Description },
            }
            .ToJsonString());

        writer.WriteEndObject();
    }
}
