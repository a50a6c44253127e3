using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Implements <see cref="IDataCache"/> interface by serializing responses in xml files and retrieving responses 
    /// from the xml files.
    /// </summary>
    public class XmlCache : IDataCache
    {
        /// <summary>
        /// Keyed by full file path. An XmlDataSource built from this cache takes this same lock, so
        /// reading and writing one file exclude each other.
        /// </summary>
        internal KeyedAsyncLock<string> CacheLock { get; } = new KeyedAsyncLock<string>();

        /// <summary>
        /// Not readonly because Clear swaps in a new instance. Folder creation and pruning run on
        /// the first write after construction or after Clear, never in a constructor.
        /// </summary>
        private Lazy<bool> isInitialized;

        /// <summary>
        /// Zero or less disables pruning. The single-path constructor leaves it at zero.
        /// </summary>
        private readonly int cacheDirectoryLimit;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlCache"/> class.
        /// </summary>
        /// <param name="rootDataDirectory">The root directory to hold xml data files.</param>
        /// <param name="credential">An object that represents the login credentials for the backend system hosting the 
        /// Planning instance.</param>
        /// <param name="instanceCode">The unique instance code for the Planning instance.</param>
        /// <param name="instanceProperties">An enumerable collection of instance properties that are arbitrary strings 
        /// to represent dynamic sources which can influence the response of a Planning call.</param>
        /// <param name="cacheDirectoryLimit">The number of directories to keep in the root cache folder.</param>
        /// <exception cref="ArgumentException">rootDataDirectory can't be null or empty.</exception>
        /// <exception cref="ArgumentNullException">credential cannot be null.</exception>
        /// <exception cref="ArgumentException">instanceCode can't be null or empty.</exception>
        public XmlCache(string rootDataDirectory, ICredential credential, string instanceCode, IEnumerable<string> instanceProperties, int cacheDirectoryLimit)
        {
            if (string.IsNullOrEmpty(rootDataDirectory))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rootDataDirectory));
            }

            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
            }

            string userName = GetInstanceFolderName(credential, instanceCode);
            string segementAndValuesHash = HashingUtility.GenerateCodeFromProperties(instanceProperties);
            // The layout is root/user code/property code. With no property content, the last
            // segment is empty and is dropped, so FolderPath is the user folder.
            FolderPath = Path.Combine(rootDataDirectory, userName, segementAndValuesHash);
            this.cacheDirectoryLimit = cacheDirectoryLimit;
            // Only prepares the lazy step. No disk access happens here.
            InitializeCache();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlCache"/> class.
        /// </summary>
        /// <param name="rootDataDirectory">The root directory to hold xml data files.</param>
        /// <exception cref="ArgumentException">rootDataDirectory can't be null or empty.</exception>
        public XmlCache(string rootDataDirectory)
        {
            if (string.IsNullOrEmpty(rootDataDirectory))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rootDataDirectory));
            }

            // The path is used as given, with no per-user layout and no pruning.
            FolderPath = rootDataDirectory;
            InitializeCache();
        }

        /// <summary>
        /// See <see cref="IDataCache.SupportsAsync"/>.
        /// </summary>
        public bool SupportsAsync => false;

        /// <summary>
        /// Gets the sub folder name for a Planning instance based on the specified credentials.
        /// </summary>
        /// <param name="credential">The credentials used for authentication to Planning instance.</param>
        /// <param name="instanceCode">The unique instance code for the Planning instance.</param>
        /// <returns>The sub folder name under which all the cache files for the Planning instance will reside.</returns>
        /// <exception cref="ArgumentNullException">credential cannot be null.</exception>
        /// <exception cref="ArgumentException">instanceCode can't be null or empty.</exception>
        public static string GetInstanceFolderName(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
            }

            return HashingUtility.GenerateCodeFromCredential(credential, instanceCode);
        }

        /// <summary>
        /// Gets the connection string of the xml cache folder.
        /// </summary>
        internal string FolderPath { get; }

        /// <summary>
        /// See <see cref="IDataCache.CacheResponse(Response, string)"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="response"/> cannot be null.</exception>
        /// <exception cref="ArgumentException"><paramref name="uniqueName"/> cannot be null or empty.</exception>
        public bool CacheResponse(Response response, string uniqueName)
        {
            // Blocks on the async write. ConfigureAwait(false) inside keeps it from waiting on the
            // caller's context.
            return CacheResponseAsync(response, uniqueName, CancellationToken.None).Result;
        }

        /// <summary>
        /// Serializes the required response object in an XML file for the given uniqueName.
        /// </summary>
        /// <param name="response">The response object to be cached.</param>
        /// <param name="uniqueName">The unique name of the file to cache the response.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The task containing the result if the operation succeeded or not.</returns>
        public async Task<bool> CacheResponseAsync(Response response, string uniqueName, CancellationToken cancellationToken)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (string.IsNullOrEmpty(uniqueName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(uniqueName));
            }

            // StartNew with an async lambda yields a Task<Task<bool>>. Unwrap makes the await wait
            // for the write itself, not just its start. If the token is already cancelled,
            // StartNew returns a cancelled task and the await throws instead of returning false.
            return await Task.Factory.StartNew(async () =>
            {
                // Lazy caches an exception from folder creation or pruning. After such a failure,
                // every write rethrows it until Clear creates a new Lazy.
                if (!isInitialized.Value)
                {
                    return false;
                }

                // Cancellation after the task starts returns false without writing.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // The unique name becomes the file name: "X" is stored as X.xml in FolderPath.
                string filePath = Path.Combine(this.FolderPath, uniqueName + DataAccessConstants.XmlFileExtension);
                // ObtainLock is paired with ReleaseLock through the finally below.
                AsyncLock cacheLock = this.CacheLock.ObtainLock(filePath);
                try
                {
                    using (await cacheLock.LockAsync().ConfigureAwait(false))
                    {
                        GeneralUtility.UnhideFileBeforeExecute(filePath, () => XmlSerializerUtility.SerializeData(filePath, response));
                    }
                }
                finally
                {
                    this.CacheLock.ReleaseLock(filePath);
                }

                // Serialization exceptions propagate rather than turning into false.
                return true;
            },
            cancellationToken,
            TaskCreationOptions.None,
            TaskScheduler.Current).Unwrap().ConfigureAwait(false);
        }

        /// <summary>
        /// Clears the xml cache files. This method attempts to delete the xml cache folder and all its contents.
        /// Once the backing folder is deleted, it is treated as if the cache was never found and is recreated upon 
        /// the next call of <see cref="CacheResponse(Response, string)"/> and, thus, <see cref="CacheResponseAsync(Response, string, CancellationToken)"/>.
        /// </summary>
        public void Clear()
        {
            // The delete result is ignored. If deletion fails, the old files stay and the folder
            // is reused.
            this.ClearCache();
            // A fresh Lazy makes the next write recreate the folder and prune again.
            InitializeCache();
        }

        /// <summary>
        /// Clears the cached xml files.
        /// </summary>
        private bool ClearCache() => ClearCache(FolderPath);

        /// <summary>
        /// Initializes an XML cache.
        /// </summary>
        private void InitializeCache()
        {
            isInitialized = new Lazy<bool>(() =>
            {
                CreateFolderIfNotExists();
                if (cacheDirectoryLimit > 0)
                {
                    MaintainCache();
                }

                return true;
            });
        }

        /// <summary>
        /// Creates the directory to be used by the connection if it doesn't exist.
        /// </summary>
        private void CreateFolderIfNotExists() => Directory.CreateDirectory(this.FolderPath);

        /// <summary>
        /// Method to delete oldest cache directories when a threshold is exceeded.
        /// </summary>
        private void MaintainCache()
        {
            // Siblings are all folders under FolderPath's parent. These are the property-code
            // folders of this user, or the user folders under the root when FolderPath is the user
            // folder. GetParent returns null for a root path, and then nothing is pruned.
            DirectoryInfo[] parentDirectory = Directory.GetParent(this.FolderPath)?.GetDirectories();
            int? directoryCount = parentDirectory?.Length;

            // A null count compares false, so nothing is pruned.
            if (directoryCount > cacheDirectoryLimit)
            {
                // Order directory by last write time descending and get all directories beyond the limit.
                foreach (DirectoryInfo directoryInfo in parentDirectory.OrderByDescending(x => x.LastWriteTime).Skip(cacheDirectoryLimit))
                {
                    // Keeps the newest cacheDirectoryLimit folders by last write time. With a
                    // limit of 3 and 5 folders, the 2 oldest are deleted.
                    ClearCache(directoryInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Clears the cached xml files in the cache.
        /// </summary>
        /// <param name="cachePath">The full file path for the cache to be deleted.</param>
        /// <returns>A boolean indicating whether or not the cache was successfully deleted.</returns>
        private static bool ClearCache(string cachePath)
        {
            bool isCacheDeleted = false;
            // IOException and NotSupportedException are logged and give false. Other exceptions,
            // such as UnauthorizedAccessException, propagate.
            try
            {
                // A folder that does not exist counts as deleted.
                if (Directory.Exists(cachePath))
                {
                    Directory.Delete(cachePath, recursive: true);
                }

                isCacheDeleted = true;
            }
            catch (IOException ex)
            {
                Logger.LogException(ex, "The folder hosting the XML caches couldn't be deleted.");
                isCacheDeleted = false;
            }
            catch (NotSupportedException ex)
            {
                Logger.LogException(ex, "The path provided is not valid.");
                isCacheDeleted = false;
            }

            return isCacheDeleted;
        }
    }
}
