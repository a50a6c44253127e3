using System.IO;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides a wrapper which derives from <see cref="FileSystemWatcher"/> instead of just wrapping it.
    /// </summary>
    internal class FileSystemWatcherWrapper : FileSystemWatcher, IFileSystemWatcher
    {
        /// <summary>
        /// The explicit implementation forwards to the FileSystemWatcher property, so both access
        /// paths share one state.
        /// </summary>
        bool IFileSystemWatcher.EnableRaisingEvents
        {
            get { return this.EnableRaisingEvents; }
            set { this.EnableRaisingEvents = value; }
        }

        /// <summary>
        /// Handlers added through the interface land on the base Changed event, so removing them
        /// through either path works.
        /// </summary>
        event FileSystemEventHandler IFileSystemWatcher.Changed
        {
            add { this.Changed += value; }
            remove { this.Changed -= value; }
        }

        public FileSystemWatcherWrapper(string path, string filter)
            : base(path, filter)
        {
        }
    }
}
