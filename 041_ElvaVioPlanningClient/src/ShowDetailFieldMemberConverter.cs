/*
 * Converts between a JSON array of detail field members and an array of ShowDetailFieldMember.
 * Read walks the array token by token: null entries stay as null slots, objects are scanned for
 * instId and descriptor with other properties skipped, and any other value becomes a member with
 * only a descriptor. ReadText turns each value into text. Write emits every non-null member as an
 * object with both properties, so a plain-string member read in comes back out as an object with a
 * null instId.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Reads the members of a detail field; a member may be null (an empty row), a plain string
    /// (a descriptor with no id) or an object with an id and a descriptor.
    /// </summary>
    internal class ShowDetailFieldMemberConverter : JsonConverter<ShowDetailFieldMember[]>
    {
        public override ShowDetailFieldMember[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null for the whole array gives a null array, the same value Write turns back
            // into null.
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException();
            }

            var members = new List<ShowDetailFieldMember>();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Null:
                        // A null entry keeps its place in the list, so later members keep their
                        // indexes.
                        members.Add(null);
                        break;
                    case JsonTokenType.StartObject:
                        var member = new ShowDetailFieldMember();
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                        {
                            // The reader is on a property name here; the next Read moves it onto
                            // the value, which ReadText or Skip consumes, leaving the reader on
                            // that value's last token for the loop's next Read.
                            string propertyName = reader.GetString();
                            reader.Read();
                            switch (propertyName)
                            {
                                case "instId":
                                    member.Id = ReadText(ref reader);
                                    break;
                                case "descriptor":
                                    member.Descriptor = ReadText(ref reader);
                                    break;
                                default:
                                    reader.Skip();
                                    break;
                            }
                        }

                        members.Add(member);
                        break;
                    default:
                        // Strings, numbers and booleans become a descriptor with no id; for
                        // example 42 gives Descriptor "42".
                        members.Add(new ShowDetailFieldMember { Descriptor = ReadText(ref reader) });
                        break;
                }
            }

            return members.ToArray();
        }

        public override void Write(Utf8JsonWriter writer, ShowDetailFieldMember[] value, JsonSerializerOptions options)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (ShowDetailFieldMember member in value)
            {
                if (member == null)
                {
                    writer.WriteNullValue();
                    continue;
                }

                writer.WriteStartObject();
                writer.WriteString("instId", member.Id);
                writer.WriteString("descriptor", member.Descriptor);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        private static string ReadText(ref Utf8JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.StartObject:
                case JsonTokenType.StartArray:
                    // Skip moves to the matching end token, so the caller's loop carries on after
                    // the nested value, and the value reads as null.
                    reader.Skip();
                    return null;
                default:
                    // Numbers and booleans are kept as their JSON text.
                    using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                    {
                        // ParseValue consumes the single token, so the reader stays in step like
                        // the other cases.
                        return document.RootElement.GetRawText();
                    }
            }
        }
    }
}
