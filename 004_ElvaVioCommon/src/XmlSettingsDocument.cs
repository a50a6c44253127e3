/*
 * Holds the settings of one XML file in memory as setting elements keyed by their name attribute.
 * Load fills a new instance through XmlRootSerializer, which hands the reader to ReadXml, and Save
 * writes through WriteXml the same way. The Create methods build one setting's element, and Set
 * stores it or removes the name, so a writer can load, apply its changes and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// The content of a settings file as used by <see cref="XmlFileSettingsProvider"/> and
    /// <see cref="XmlFileSettingsWriter"/>: under the root element, one setting element per name,
    /// holding either the value as text or a serialized object as its child element.
    /// </summary>
    internal class XmlSettingsDocument : IXmlSerializable
    {
        private const string SettingElementName = "setting";
        private const string NameAttributeName = "name";

        /// <summary>
        /// Keeps each whole element, name attribute included, so WriteXml writes it back unchanged;
        /// a name read twice keeps the later element.
        /// </summary>
        private readonly Dictionary<string, XElement> settings = new Dictionary<string, XElement>(StringComparer.Ordinal);

        public static XmlSettingsDocument Load(string filePath, string xmlRootName)
        {
            var document = new XmlSettingsDocument();
            // A missing file gives an empty document, so the first save starts from nothing.
            if (File.Exists(filePath))
            {
                // Another provider may save the file meanwhile; a half-written file fails to read.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = XmlReader.Create(stream))
                {
                    new XmlRootSerializer(new XmlRootAttribute(xmlRootName), document).ReadXml(reader);
                }
            }

            return document;
        }

        public void Save(string filePath, string xmlRootName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));

            // A provider that reloads the file meanwhile reads it with FileShare.ReadWrite (see Load).
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartDocument();
                new XmlRootSerializer(new XmlRootAttribute(xmlRootName), this).WriteXml(writer);
                writer.WriteEndDocument();
            }
        }

        public bool TryGetText(string name, out string text)
        {
            text = null;
            // A setting with a child element holds an object, so it reports false here; an empty
            // element gives an empty string and true.
            if (this.settings.TryGetValue(name, out XElement element) && !element.HasElements)
            {
                text = element.Value;
                return true;
            }

            return false;
        }

        public bool TryGetObject<T>(string name, out T value) where T : class
        {
            value = null;
            // Only the first child element is read; a text-only setting or an unknown name gives
            // false and null.
            XElement content = this.settings.TryGetValue(name, out XElement element) ? element.Elements().FirstOrDefault() : null;
            if (content == null)
            {
                return false;
            }

            using (XmlReader reader = content.CreateReader())
            {
                // The child must be XML that XmlSerializer wrote for T, as CreateObject makes;
                // other content makes Deserialize throw.
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }

            return true;
        }

        /// <summary>
        /// Sets the setting to <paramref name="content"/>; null removes it.
        /// </summary>
        public void Set(string name, XElement content)
        {
            if (content == null)
            {
                this.settings.Remove(name);
            }
            else
            {
                this.settings[name] = content;
            }
        }

        public static XElement CreateText(string name, string text)
        {
            // Null text gives no element, which Set takes as removal; "Theme" with "Dark" gives
            // <setting name="Theme">Dark</setting>.
            return text == null ? null : new XElement(SettingElementName, new XAttribute(NameAttributeName, name), text);
        }

        public static XElement CreateObject<T>(string name, T value) where T : class
        {
            if (value == null)
            {
                return null;
            }

            // The object is serialized into its own document first; its root then becomes the
            // setting's only child, the shape TryGetObject reads.
            var content = new XDocument();
            using (XmlWriter writer = content.CreateWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }

            return new XElement(SettingElementName, new XAttribute(NameAttributeName, name), content.Root);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the current element, root included, as one tree; children without a name
            // attribute are dropped and so are lost on the next save.
            var root = (XElement)XNode.ReadFrom(reader);
            foreach (XElement element in root.Elements(SettingElementName))
            {
                string name = (string)element.Attribute(NameAttributeName);
                if (name != null)
                {
                    this.settings[name] = element;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only the setting elements; the caller writes the root around them, which is
            // how Save applies its root name.
            foreach (XElement element in this.settings.Values)
            {
                element.WriteTo(writer);
            }
        }
    }
}
