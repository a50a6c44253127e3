using System;
using System.IO;
using System.Linq;
using System.Text.Json;

using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// This class handles pluggable debug functions, like serializing responses to xml    
    /// </summary>
    internal static class DebugHelper
    {
        private const string XmlExtension = ".xml";
        private const string JsonExtension = ".json";

        /// <summary>
        /// Put before the prefix of an error file, so that <see cref="Erase"/> keeps it.
        /// </summary>
        private const string ErrorFilePrefix = "Error";

        /// <summary>
        /// Serializes response to xml.  This adds a guid prefix to the filename
        /// </summary>
        /// <param name="prefixId">a guid that gets prepended to the filename</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        /// <param name="subDirectory">Subdirectory to save this file at</param>
        /// <param name="adapterSettings">Adapter settings instance</param>
        public static void Serialize(Guid prefixId, XmlResponse data, string subDirectory, AdapterSettings adapterSettings)
        {
            // A Guid prefix is turned into its short string form so all files for one request
            // share the same prefix.
            Serialize(prefixId.ToStringShort(), data, subDirectory, adapterSettings);
        }

        /// <summary>
        /// Serializes response to xml.  This adds a prefix to the filename
        /// </summary>
        /// <param name="prefix">all the response files coming from the same request are named starting with this prefix</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        /// <param name="subDirectory">If not null then the requests will be written to a child folder of the output directory.</param>
        /// <param name="adapterSettings">Adapter settings instance</param>
        public static void Serialize(string prefix, XmlResponse data, string subDirectory, AdapterSettings adapterSettings)
        {
            Serialize<XmlResponse>(prefix, data,  subDirectory, outputPath =>
            {
                XmlRequestSerializer.SerializeResponse(outputPath, data);
            }, adapterSettings, XmlExtension);
        }

        public static void Serialize<T>(Guid prefixId, XmlRequest<T> data, string subDirectory, AdapterSettings adapterSettings)
             where T : XmlResponse
        {
            Serialize(prefixId.ToStringShort(), data, subDirectory, adapterSettings);
        }

        public static void Serialize<T>(string prefix, XmlRequest<T> data, string subDirectory, AdapterSettings adapterSettings)
             where T : XmlResponse
        {
            Serialize(prefix, data, subDirectory, outputPath =>
            {
                XmlRequestSerializer.SerializeRequest(outputPath, data);
            }, adapterSettings, XmlExtension);
        }

        /// <summary>
        /// Serializes json response to a file using JsonSerialization.SerializeDataToJson.
        /// </summary>
        /// <param name="prefixId">a guid that gets prepended to the filename</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        /// <param name="subDirectory">Subdirectory to save this file at</param>
        public static void SerializeJson<T>(Guid prefixId, T data, string subDirectory, AdapterSettings adapterSettings)
        {
            SerializeJson(prefixId.ToStringShort(), data, subDirectory, adapterSettings);
        }

        /// <summary>
        /// Serializes json response to a file using JsonSerialization.SerializeDataToJson.
        /// </summary>
        /// <param name="prefix">all the response files coming from the same request are named starting with this prefix</param>
        /// <param name="subDirectory">If not null then the requests will be written to a child folder of the output directory.</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        public static void SerializeJson<T>(string prefix, T data, string subDirectory, AdapterSettings adapterSettings)
        {
            SerializeJson(prefix, data, subDirectory, new JsonSerializerOptions { WriteIndented = true }, adapterSettings);
        }

        /// <summary>
        /// Serializes json response to a file using JsonSerialization.SerializeDataToJson.
        /// </summary>
        /// <param name="prefix">all the response files coming from the same request are named starting with this prefix</param>
        /// <param name="subDirectory">If not null then the requests will be written to a child folder of the output directory.</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        /// <param name="jsonSerializerOptions">optional serializer options</param>
        public static void SerializeJson<T>(string prefix, T data, string subDirectory, JsonSerializerOptions jsonSerializerOptions, AdapterSettings adapterSettings)
        {
            // Checked early so that copying the options is skipped when debugging is off; the
            // shared Serialize checks it again.
            if (!adapterSettings.AreDebugFeaturesEnabled)
            {
                return;
            }

            // The caller's options are copied rather than changed, and indenting is always forced
            // on, even when options are passed in.
            var serializerOptions = jsonSerializerOptions == null ? new JsonSerializerOptions() : new JsonSerializerOptions(jsonSerializerOptions);
            serializerOptions.WriteIndented = true;

            Serialize<T>(prefix, data, subDirectory, outputPath =>
            {
                JsonSerialization.SerializeDataToJson(outputPath, data, serializerOptions);
            }, adapterSettings, JsonExtension);
        }

        /// <summary>
        /// Logs the errors of a failed response and serializes the response to an error file that <see cref="Erase"/> keeps.
        /// </summary>
        /// <param name="prefixId">the guid of the request the response belongs to</param>
        /// <param name="data">the failed response</param>
        /// <param name="subDirectory">Subdirectory to save this file at</param>
        /// <param name="adapterSettings">Adapter settings instance</param>
        public static void LogError(Guid prefixId, XmlResponse data, string subDirectory, AdapterSettings adapterSettings)
        {
            string prefix = prefixId.ToStringShort();
            Logger.WriteError("Request {0} failed: {1}", prefix, string.Join(Environment.NewLine, data.Errors?.Select(e => e.Text) ?? Enumerable.Empty<string>()));
            Serialize(ErrorFilePrefix + prefix, data, subDirectory, adapterSettings);
        }

        /// <summary>
        /// Deletes the request and response files of a request; its error files stay.
        /// </summary>
        /// <param name="prefixId">the guid that was prepended to the file names of the request</param>
        /// <param name="logId">the id under which the service logged the request, if any</param>
        /// <param name="subDirectory">Subdirectory the files were saved at</param>
        /// <param name="adapterSettings">Adapter settings instance</param>
        public static void Erase(Guid prefixId, string logId, string subDirectory, AdapterSettings adapterSettings)
        {
            if (!adapterSettings.AreDebugFeaturesEnabled || string.IsNullOrEmpty(adapterSettings.RequestResponseOutputPath))
            {
                return;
            }

            string directoryPath = string.IsNullOrEmpty(subDirectory) ? adapterSettings.RequestResponseOutputPath : Path.Combine(adapterSettings.RequestResponseOutputPath, subDirectory);
            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            string prefix = prefixId.ToStringShort();
            foreach (string filePath in Directory.GetFiles(directoryPath, prefix + "*"))
            {
                File.Delete(filePath);
            }

            // The service keeps its own log of the request, which can still be found by this id.
            if (!string.IsNullOrEmpty(logId))
            {
                Logger.WriteVerbose("The debug files {0} of the request logged by the service as {1} were erased.", prefix, logId);
            }
        }

        /// <summary>
        /// Creates a directory for serialization if one did not exist and serializes the data into it.
        /// </summary>
        /// <param name="prefix">all the response files coming from the same request are named starting with this prefix</param>
        /// <param name="data">an response from a specific call that will be serialized</param>
        /// <param name="subDirectory">If not null then the requests will be written to a child folder of the output directory.</param>
        /// <param name="serializationAction">An action that defines how the data will be serialized</param>
        /// <param name="adapterSettings">Adapter settings instance</param>
        /// <param name="extension">File extension to use on serialized file</param>
        private static void Serialize<T>(string prefix, T data, string subDirectory, Action<string> serializationAction, AdapterSettings adapterSettings, string extension)
        {
            // Nothing is written unless debugging is on and the output directory is set and
            // already exists; only a subdirectory is ever created.
            if (!adapterSettings.AreDebugFeaturesEnabled ||
                string.IsNullOrEmpty(adapterSettings.RequestResponseOutputPath) ||
                !Directory.Exists(adapterSettings.RequestResponseOutputPath))
            {
                return;
            }

            // An empty or null subdirectory writes straight into the output directory.
            bool createSubdirectory = !string.IsNullOrEmpty(subDirectory);
            string parentDirectoryPath = createSubdirectory ? Path.Combine(adapterSettings.RequestResponseOutputPath, subDirectory) : adapterSettings.RequestResponseOutputPath;

            if (createSubdirectory)
            {
                Directory.CreateDirectory(parentDirectoryPath);
            }

            // The file name is the prefix, then the runtime type name, then the extension, for
            // example "ab12" + "CurrencyResponse" + ".json"; writing the same prefix and type
            // again goes to the same file.
            string outputFilePath = Path.Combine(parentDirectoryPath, prefix + data.GetType().Name + extension);
            serializationAction.Invoke(outputFilePath);
        }
    }
}
