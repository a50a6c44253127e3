/*
 * Converts a Dimension to and from a JSON object holding a numeric type id and an optional id.
 * Writing maps the ElementType to a HypercubeTypeId, and reading maps the number back. The two
 * mappings are not exact inverses: every element type without its own case is written as
 * CustomDimension, and every unmatched type id is read as ElementType.Dimension. Unknown
 * properties are skipped when reading.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// Writes a dimension as {"typeId": n, "id": "..."}: the type id is the <see cref="HypercubeTypeId"/>
/// of the element type (0 for a custom dimension), the id is the element's own id.
/// </summary>
public class DimensionJsonConverter : JsonConverter<Dimension>
{
    private const string TypeIdPropertyName = "typeId";
    private const string IdPropertyName = "id";

    public override Dimension? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        var dimension = new Dimension();
        // Properties may come in any order. A missing typeId leaves ElementType at its default,
        // and a missing id leaves Id null.
        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
        {
            string? propertyName = reader.GetString();
            reader.Read();
            switch (propertyName)
            {
                case TypeIdPropertyName:
                    // Any int is cast without a range check, and unknown values fall to
                    // ElementType.Dimension. A typeId that is not an integer number makes GetInt32
                    // throw.
                    dimension.ElementType = ToElementType((HypercubeTypeId)reader.GetInt32());
                    break;
                case IdPropertyName:
                    // The id may arrive as a JSON number or a string. A number such as 42 becomes
                    // "42" in invariant culture, and a JSON null gives a null Id.
                    dimension.Id = reader.TokenType == JsonTokenType.Number
                        ? reader.GetInt64().ToString(CultureInfo.InvariantCulture)
                        : reader.GetString();
                    break;
                default:
                    // Skip passes over an object or array value as a whole, so the loop resumes at
                    // the next property name.
                    reader.Skip();
                    break;
            }
        }

        return dimension;
    }

    public override void Write(Utf8JsonWriter writer, Dimension value, JsonSerializerOptions options)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        writer.WriteStartObject();
        writer.WriteNumber(TypeIdPropertyName, (int)ToTypeId(value.ElementType));
        // A null Id is left out rather than written as null; Read then leaves Id null.
        if (value.Id != null)
        {
            writer.WriteString(IdPropertyName, value.Id);
        }

        writer.WriteEndObject();
    }

    private static HypercubeTypeId ToTypeId(ElementType elementType)
    {
        switch (elementType)
        {
            case ElementType.Account:
                return HypercubeTypeId.Account;
            case ElementType.AccountAttribute:
                return HypercubeTypeId.AccountAttribute;
            case ElementType.Currency:
                return HypercubeTypeId.Currency;
            case ElementType.DimensionAttribute:
                return HypercubeTypeId.DimensionAttribute;
            case ElementType.Level:
                return HypercubeTypeId.Level;
            case ElementType.LevelAttribute:
                return HypercubeTypeId.LevelAttribute;
            case ElementType.Time:
                return HypercubeTypeId.Time;
            case ElementType.Version:
                return HypercubeTypeId.Version;
            // Every other element type, Dimension included, is written as CustomDimension.
            default:
                return HypercubeTypeId.CustomDimension;
        }
    }

    private static ElementType ToElementType(HypercubeTypeId typeId)
    {
        switch (typeId)
        {
            case HypercubeTypeId.Account:
                return ElementType.Account;
            case HypercubeTypeId.AccountAttribute:
                return ElementType.AccountAttribute;
            case HypercubeTypeId.Currency:
                return ElementType.Currency;
            case HypercubeTypeId.DimensionAttribute:
                return ElementType.DimensionAttribute;
            case HypercubeTypeId.Level:
                return ElementType.Level;
            case HypercubeTypeId.LevelAttribute:
                return ElementType.LevelAttribute;
            case HypercubeTypeId.Time:
                return ElementType.Time;
            case HypercubeTypeId.Version:
                return ElementType.Version;
            // CustomDimension and any unlisted id come back as ElementType.Dimension. A Dimension
            // that is written and read again keeps its type, while other unlisted element types
            // turn into Dimension.
            default:
                return ElementType.Dimension;
        }
    }
}
