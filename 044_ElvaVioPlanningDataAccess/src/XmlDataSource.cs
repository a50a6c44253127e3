using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents a data source where the responses are served from serialized xml files. The xml files are deserialized 
    /// to cast the objects into their respective objects.
    /// </summary>
    public sealed class XmlDataSource : IDataSource
    {
        /// <summary>
        /// Each request is read from UniqueName plus ".xml" inside this folder.
        /// </summary>
        private readonly string folderPath;

        /// <summary>
        /// See <see cref="IDataSource.SourceType"/>.
        /// </summary>
        public DataSourceType SourceType { get; }

        /// <summary>
        /// Since we are dealing with IO operations, we can't have deadlocks by enabling locking files at the class level
        /// or application level; we need to lock at the file level. So we create a lock that enables locking on 
        /// individual file paths.
        /// </summary>
        private readonly KeyedAsyncLock<string> locks = new KeyedAsyncLock<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataSource"/> class.
        /// </summary>
        /// <param name="credential">An object that represents the login credentials for the backend system hosting the 
        /// Planning instance.</param>
        /// <param name="instanceCode">The unique instance code for the Planning instance.</param>
        /// <param name="instanceProperties">An enumerable collection of instance properties that are arbitrary strings 
        /// to represent dynamic sources which can influence the response of a Planning call.</param>
        /// <param name="rootDataDirectory">The path of the directory that houses the data xml files.</param>
        /// <exception cref="ArgumentNullException"><paramref name="credential"/> cannot be null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="instanceCode"/> cannot be empty.</exception>
        public XmlDataSource(ICredential credential, string instanceCode, IEnumerable<string> instanceProperties, string rootDataDirectory)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
            }

            // Uses the same layout as the XmlCache credential constructor, so equal credential,
            // instance code and properties resolve to the same folder. SourceType stays None, so
            // the versioned provider uses this source only when its stored version matches.
            string userName = HashingUtility.GenerateCodeFromCredential(credential, instanceCode);
            string segementAndValuesHash = HashingUtility.GenerateCodeFromProperties(instanceProperties);
            folderPath = Path.Combine(rootDataDirectory, userName, segementAndValuesHash);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataSource"/> class with the specified xml cache.
        /// </summary>
        /// <param name="xmlCache">The fully configured XML cache.</param>
        /// <param name="isTemporary">Identifies whether or not the cache is temporary (<c>true</c>) or managed (<c>false</c>).</param>
        public XmlDataSource(XmlCache xmlCache, bool isTemporary) : this(xmlCache?.FolderPath)
        {
            // The chained constructor runs first, and it rejects the null path that a null cache
            // produces. Temporary sources serve only when no current version is known. None
            // sources serve only when their version matches.
            SourceType = isTemporary ? DataSourceType.Temporary : DataSourceType.None;
            if (xmlCache != null)
            {
                // Replaces the lock from the field initializer with the cache's lock, so reads
                // wait for writes to the same file.
                this.locks = xmlCache.CacheLock;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataSource"/> class.
        /// </summary>
        /// <param name="rootDataDirectory">The path of the directory that houses the data xml files.</param>
        public XmlDataSource(string rootDataDirectory)
        {
            if (string.IsNullOrWhiteSpace(rootDataDirectory))
            {
                throw new ArgumentException("Value can't be null or empty", nameof(rootDataDirectory));
            }

            // SourceType stays None.
            folderPath = rootDataDirectory;
        }

        /// <summary>
        /// Returns the response by invoking <see cref="GetResponseAsync{TResponse, TRequest}(TRequest, CancellationToken)"/>.
        /// Getting a response from an xml file involves using file IO. The response is returned after it is deserialized 
        /// from the contents of the related xml file.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call.</typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to process.</param>
        /// <returns>The response from the XML cache.</returns>
        public TResponse GetResponse<TResponse, TRequest>(TRequest request)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            // Blocks on the async read. The versioned provider reads version files through this
            // while building its source list.
            return this.GetResponseAsync<TResponse, TRequest>(request, CancellationToken.None).Result;
        }

        /// <summary>
        /// Returns the response asynchronously from an xml file. The path to the xml file is resolved based on xml cache folder 
        /// and the unique name of the request. The response is returned after it is deserialized from the file contents.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call.</typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to process.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The response for an asynchronous API call.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="request"/> cannot be null.</exception>
        public async Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Stays null when the file does not exist, so the provider moves on to the next
            // source.
            TResponse result = default(TResponse);

            string name = request.UniqueName;
            string filePath = Path.Combine(folderPath, name + DataAccessConstants.XmlFileExtension);

            AsyncLock fileLock = this.locks.ObtainLock(filePath);
            try
            {
                using (await fileLock.LockAsync().ConfigureAwait(false))
                {
                    // The existence check runs under the lock, so a write made through a shared
                    // lock is never seen half done.
                    if (File.Exists(filePath))
                    {
                        // XmlSerializer reports malformed content as InvalidOperationException,
                        // which is caught below. The file is not deleted and stays until a cache
                        // write replaces it. IO errors are not caught.
                        result = await XmlSerializerUtility.DeserializeDataAsync<TResponse>(filePath, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // In this case the last serialization of http or SAML response Xml got truncated or corrupted during serialization, return null.
                result = default(TResponse);
            }
            finally
            {
                // Paired with ObtainLock and runs even when the read fails.
                this.locks.ReleaseLock(filePath);
            }

            return result;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <returns>Not supported.</returns>
        /// <exception cref="NotSupportedException">Not supported.</exception>
        public SequenceResult GetSequences()
        {
            // Sequences are not stored as XML, so this source cannot serve them.
            throw new NotSupportedException();
        }
    }
}
