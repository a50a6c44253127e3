using System;
using System.IO;
using System.Xml;

namespace ElvaVio.Common
{
    /// <summary>
    /// Reads settings from an XML file, and reloads them, raising <see cref="SettingsUpdated"/>,
    /// whenever the file changes.
    /// </summary>
    public class XmlFileSettingsProvider : SettingsProvider, IPersistedSettingsProvider, IDisposable
    {
        private readonly string filePath;
        private readonly string xmlRootName;
        private readonly object syncRoot = new object();
        private readonly IFileSystemWatcher watcher;
        private XmlSettingsDocument document;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileSettingsProvider"/> class.
        /// </summary>
        /// <param name="filePath">The settings file; it need not exist yet.</param>
        /// <param name="xmlRootName">The name of the file's root element.</param>
        public XmlFileSettingsProvider(string filePath, string xmlRootName)
        {
            this.filePath = Path.GetFullPath(Throw.IfNullOrEmpty(filePath, nameof(filePath)));
            this.xmlRootName = Throw.IfNullOrEmpty(xmlRootName, nameof(xmlRootName));
            this.document = XmlSettingsDocument.Load(this.filePath, this.xmlRootName);

            // The folder is created so that the file can be watched before it is first written.
            string folder = Path.GetDirectoryName(this.filePath);
            Directory.CreateDirectory(folder);
            this.watcher = new FileSystemWatcherWrapper(folder, Path.GetFileName(this.filePath));
            this.watcher.Changed += this.OnFileChanged;
            this.watcher.EnableRaisingEvents = true;
        }

        /// <inheritdoc />
        public event EventHandler SettingsUpdated;

        /// <inheritdoc />
        public bool DoSettingsExist()
        {
            return File.Exists(this.filePath);
        }

        /// <inheritdoc />
        public T GetObjectValue<T>(string key) where T : class
        {
            return this.GetObjectValue<T>(key, null);
        }

        /// <inheritdoc />
        public T GetObjectValue<T>(string key, T defaultValue) where T : class
        {
            Throw.IfNullOrEmpty(key, nameof(key));
            lock (this.syncRoot)
            {
                return this.document.TryGetObject(key, out T value) ? value : defaultValue;
            }
        }

        public void Dispose()
        {
            this.watcher.Changed -= this.OnFileChanged;
            this.watcher.Dispose();
        }

        protected override object GetValueInternal(string valueName, object defaultValue)
        {
            Throw.IfNullOrEmpty(valueName, nameof(valueName));
            lock (this.syncRoot)
            {
                return this.document.TryGetText(valueName, out string text) ? text : defaultValue;
            }
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            XmlSettingsDocument reloaded;
            try
            {
                reloaded = XmlSettingsDocument.Load(this.filePath, this.xmlRootName);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException)
            {
                // The file is still being written; the change event that ends the write reloads it.
                Logger.LogExceptionVerbose(ex, "Settings file " + this.filePath + " could not be read.");
                return;
            }

            lock (this.syncRoot)
            {
                this.document = reloaded;
            }

            this.SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
