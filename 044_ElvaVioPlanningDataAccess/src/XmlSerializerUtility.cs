using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Writes responses to, and reads them back from, the XML files of the cache.
    /// </summary>
    internal static class XmlSerializerUtility
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// Writes the data as XML by its runtime type, replacing the file.
        /// </summary>
        public static void SerializeData(string filePath, object data)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(filePath));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false) }))
            {
                GetSerializer(data.GetType()).Serialize(writer, data, namespaces);
            }
        }

        /// <summary>
        /// Reads the file as XML of the given type. Malformed content throws
        /// <see cref="InvalidOperationException"/>.
        /// </summary>
        public static async Task<T> DeserializeDataAsync<T>(string filePath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(filePath));
            }

            using (var content = new MemoryStream())
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
                {
                    await stream.CopyToAsync(content, 81920, cancellationToken).ConfigureAwait(false);
                }

                content.Position = 0;
                using (XmlReader reader = XmlReader.Create(content, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
                {
                    return (T)GetSerializer(typeof(T)).Deserialize(reader);
                }
            }
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }
    }
}
