using System.Collections.ObjectModel;
using System.Text.Json;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.Hypercube
{
    /// <summary>
    /// Handles the two properties a write reply adds, "dimensionSets" and "errorDetails", on top of
    /// what the base converter reads and writes.
    /// </summary>
    public class WriteResponseConverter : JsonResponseConverter
    {
        protected override JsonResponse CreateResponse() => new WriteResponse();

        protected override bool ReadProperty(ref Utf8JsonReader reader, JsonResponse response, string propertyName, JsonSerializerOptions options)
        {
            Throw.IfNull(response, nameof(response));
            Throw.IfNullOrWhiteSpace(propertyName, nameof(propertyName));

            // Let base see if it knows what this property is.
            if (base.ReadProperty(ref reader, response, propertyName, options))
            {
                return true;
            }

            // Try to cast the response to WriteResponse to access properties.
            var writeResponse = response as WriteResponse;
            if (writeResponse == null)
            {
                // Not a WriteResponse, so ignore this property.
                return false;
            }

            switch (propertyName)
            {
                case "dimensionSets":
                    // Deserialize the dimension sets into a collection of DimensionSet objects.
                    var dimensionSets = JsonSerializer.Deserialize<Collection<DimensionSet>>(ref reader, options);
                    // A JSON null deserializes to null here, so the property then adds nothing and
                    // no exception is raised.
                    if (dimensionSets != null)
                    {
                        // Items are appended, not assigned, so a repeated "dimensionSets" property
                        // accumulates sets rather than replacing earlier ones.
                        foreach (var ds in dimensionSets)
                        {
                            writeResponse.DimensionSets.Add(ds);
                        }
                    }
                    break;

                // A later "errorDetails" overwrites an earlier one, and a JSON null sets Error
                // back to null.
                case "errorDetails":
                    // Deserialize the error details.
                    writeResponse.Error = JsonSerializer.Deserialize<WriteResponseError>(ref reader, options);
                    break;

                default:
                    // Property not handled.
                    return false;
            }

            // Returning true tells the caller the reader has consumed this property's value.
            return true;
        }

        /// <summary>
        /// Base properties come first, so "dimensionSets" and "errorDetails" always follow them in
        /// the written object.
        /// </summary>
        protected override void WriteCore(Utf8JsonWriter writer, JsonResponse value, JsonSerializerOptions options)
        {
            Throw.IfNull(writer, nameof(writer));
            Throw.IfNull(value, nameof(value));

            // Write any base properties first.
            base.WriteCore(writer, value, options);

            // Attempt to cast value to WriteResponse to access its properties.
            var writeResponse = value as WriteResponse;
            if (writeResponse == null)
            {
                // Not a WriteResponse => nothing else to write here.
                return;
            }

            // Write dimension sets if any.
            if (writeResponse.DimensionSets?.Count > 0)
            {
                // An empty or null collection writes no property at all, so a round trip never
                // produces "dimensionSets": [].
                writer.WriteStartArray("dimensionSets");
                foreach (var ds in writeResponse.DimensionSets)
                {
                    // Serialize each DimensionSet object.
                    writer.WriteRawValue(JsonSerializer.Serialize(ds, options));
                }
                writer.WriteEndArray();
            }

            // Write error details if present.
            if (writeResponse.Error != null)
            {
                writer.WritePropertyName("errorDetails");
                // Each value is serialized separately and inserted as raw JSON, with the same
                // options used for the whole reply.
                writer.WriteRawValue(JsonSerializer.Serialize(writeResponse.Error, options));
            }
        }
    }
}
