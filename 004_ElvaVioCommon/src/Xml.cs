using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Reads and writes objects as XML with <see cref="XmlSerializer"/>, to and from files,
    /// streams and text.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Writes <paramref name="data"/> to the file, creating the file and its folder if needed.
        /// </summary>
        public static void SerializeData<T>(string filePath, T data)
        {
            SerializeData(filePath, data, false);
        }

        /// <summary>
        /// Writes <paramref name="data"/> to the file, creating the file and its folder if needed.
        /// With <paramref name="onlyIfChanged"/>, a file that already holds the same XML is left
        /// untouched, so its last-modified date stays.
        /// </summary>
        public static void SerializeData<T>(string filePath, T data, bool onlyIfChanged)
        {
            Throw.IfNullOrEmpty(filePath, nameof(filePath));

            string content;
            using (var writer = new Utf8StringWriter())
            {
                SerializeData(writer, data);
                content = writer.ToString();
            }

            if (onlyIfChanged && File.Exists(filePath) && File.ReadAllText(filePath, Encoding.UTF8) == content)
            {
                return;
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(folder);
            File.WriteAllText(filePath, content, new UTF8Encoding(false));
        }

        public static void SerializeData<T>(Stream stream, T data)
        {
            Throw.IfNull(stream, nameof(stream));
            new XmlSerializer(typeof(T)).Serialize(stream, data);
        }

        public static void SerializeData<T>(TextWriter writer, T data)
        {
            Throw.IfNull(writer, nameof(writer));
            new XmlSerializer(typeof(T)).Serialize(writer, data);
        }

        public static T DeserializeData<T>(string filePath)
        {
            Throw.IfNullOrEmpty(filePath, nameof(filePath));
            using (var stream = File.OpenRead(filePath))
            {
                return DeserializeData<T>(stream);
            }
        }

        public static T DeserializeData<T>(Stream stream)
        {
            Throw.IfNull(stream, nameof(stream));
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static T DeserializeData<T>(TextReader reader)
        {
            Throw.IfNull(reader, nameof(reader));
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>
        /// Makes the XML declaration say UTF-8, the encoding the file is written in.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
