/*
 * Lets Json.NET carry booleans as integers. Every non-null bool is written as 1 or 0. Reading
 * accepts a JSON boolean, any integer or a string. Null is kept only when the target is bool?.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Writes a boolean as 1 or 0 and reads 1/0 as well as true/false.
    /// </summary>
    public class BoolToIntConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    // A plain bool can't hold null, so a null token reads as false for it, while
                    // bool? keeps null.
                    return objectType == typeof(bool?) ? (object)null : false;
                case JsonToken.Boolean:
                    return (bool)reader.Value;
                case JsonToken.Integer:
                    // Any non-zero integer is true, so 2 or -1 read as true. Converting through
                    // Int64 also covers values past the int range.
                    return Convert.ToInt64(reader.Value, System.Globalization.CultureInfo.InvariantCulture) != 0;
                case JsonToken.String:
                    string text = (string)reader.Value;
                    // Only "1" or "true" in any letter case give true. "0", "yes" or an empty
                    // string all give false rather than an error.
                    return text == "1" || string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase);
                default:
                    throw new JsonSerializationException("Unexpected token " + reader.TokenType + " for a boolean.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // A non-null value is unboxed as bool, so true is written as 1 and false as 0.
            writer.WriteValue((bool)value ? 1 : 0);
        }
    }
}
