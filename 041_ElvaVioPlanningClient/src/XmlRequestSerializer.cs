using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Writes requests as their "call" XML and reads responses from their "response" XML, to
    /// streams or to files.
    /// </summary>
    public static class XmlRequestSerializer
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        private static readonly XmlSerializerNamespaces noNamespaces = CreateNoNamespaces();

        /// <summary>
        /// Writes the object's XML, without namespace declarations, to the stream as UTF-8.
        /// </summary>
        public static void Serialize(Stream stream, object data)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                GetSerializer(data.GetType()).Serialize(writer, data, noNamespaces);
            }
        }

        /// <summary>
        /// Reads a response of the given type from the stream.
        /// </summary>
        public static TResponse DeserializeResponse<TResponse>(Stream stream)
            where TResponse : XmlResponse
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false, IgnoreWhitespace = true, IgnoreComments = true }))
            {
                return (TResponse)GetSerializer(typeof(TResponse)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the request's XML to the file.
        /// </summary>
        public static void SerializeRequest<TResponse>(string outputPath, XmlRequest<TResponse> request)
            where TResponse : XmlResponse
        {
            SerializeToFile(outputPath, request);
        }

        /// <summary>
        /// Writes the response's XML to the file.
        /// </summary>
        public static void SerializeResponse(string outputPath, XmlResponse response)
        {
            SerializeToFile(outputPath, response);
        }

        private static void SerializeToFile(string outputPath, object data)
        {
            using (var stream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                Serialize(stream, data);
            }
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            // XmlSerializer generates an assembly for each type; the cache keeps that to one per type.
            return serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }

        private static XmlSerializerNamespaces CreateNoNamespaces()
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            return namespaces;
        }
    }
}
