using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The JSON settings the planning requests share, and a helper that writes data to a JSON file.
    /// </summary>
    public static class JsonSerialization
    {
        /// <summary>
        /// Options every JSON request starts from: camel-case names, case-insensitive reads and no
        /// null properties written.
        /// </summary>
        public static JsonSerializerOptions CommonOptions { get; } = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        /// <summary>
        /// Options used by a JSON request that names none of its own.
        /// </summary>
        public static JsonSerializerOptions DefaultJsonSerializerOptions => CommonOptions;

        /// <summary>
        /// Writes the data as JSON to the file, replacing any file already there.
        /// </summary>
        /// <param name="outputPath">The file to write</param>
        /// <param name="data">The data to serialize</param>
        /// <param name="options">The serializer options; the common options when null</param>
        public static void SerializeDataToJson<T>(string outputPath, T data, JsonSerializerOptions options)
        {
            if (string.IsNullOrEmpty(outputPath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(outputPath));
            }

            using (var stream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = options?.WriteIndented ?? false }))
            {
                JsonSerializer.Serialize(writer, data, options ?? CommonOptions);
            }
        }
    }
}
