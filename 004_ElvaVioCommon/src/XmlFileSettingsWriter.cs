using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// Writes settings to the XML file read by <see cref="XmlFileSettingsProvider"/>. Values set
    /// or deleted are kept until <see cref="Save"/>, which merges them into the file as it is then.
    /// </summary>
    public class XmlFileSettingsWriter : SettingsWriter, IPersistedSettingsWriter
    {
        private readonly string filePath;
        private readonly string xmlRootName;

        /// <summary>
        /// Pending changes by name; a null element deletes the setting.
        /// </summary>
        private readonly Dictionary<string, XElement> changes = new Dictionary<string, XElement>(StringComparer.Ordinal);

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileSettingsWriter"/> class.
        /// </summary>
        /// <param name="filePath">The settings file; it is created on the first save.</param>
        /// <param name="xmlRootName">The name of the file's root element.</param>
        public XmlFileSettingsWriter(string filePath, string xmlRootName)
        {
            this.filePath = Throw.IfNullOrEmpty(filePath, nameof(filePath));
            this.xmlRootName = Throw.IfNullOrEmpty(xmlRootName, nameof(xmlRootName));
        }

        /// <inheritdoc />
        public void SetObjectValue<T>(string key, T value) where T : class
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            this.SetChange(key, XmlSettingsDocument.CreateObject(key, value));
        }

        /// <inheritdoc />
        public void Save()
        {
            lock (this.changes)
            {
                XmlSettingsDocument document = XmlSettingsDocument.Load(this.filePath, this.xmlRootName);
                foreach (KeyValuePair<string, XElement> change in this.changes)
                {
                    document.Set(change.Key, change.Value);
                }

                document.Save(this.filePath, this.xmlRootName);
                this.changes.Clear();
            }
        }

        protected override void SetValueInternal<T>(string key, T value)
        {
            this.SetChange(key, XmlSettingsDocument.CreateText(key, ConvertToString(value)));
        }

        /// <summary>
        /// A null string deletes the setting, so that it reads back as the default.
        /// </summary>
        protected override void SetValueInternal(string key, string value)
        {
            this.SetChange(key, XmlSettingsDocument.CreateText(key, value));
        }

        protected override void SetBinaryValueInternal(string key, byte[] value)
        {
            this.SetChange(key, XmlSettingsDocument.CreateText(key, value == null ? null : Convert.ToBase64String(value)));
        }

        protected override void DeleteInternal(string key)
        {
            this.SetChange(key, null);
        }

        private void SetChange(string key, XElement content)
        {
            lock (this.changes)
            {
                this.changes[key] = content;
            }
        }
    }
}
