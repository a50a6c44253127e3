using System;
using System.Collections.Generic;
using System.IO;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
	/// <summary>
	/// Provides access to xml cache services.
	/// </summary>
	public static class XmlCacheManager
	{
		/// <summary>
		/// The location where all cache files are stored.
		/// </summary>
		public static string CacheRootFolder
		{
			get
			{
				// Resolves per user, under the local application data folder, on every read.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElvaVio", "Planning");
			}
		}

		/// <summary>
		/// Gets a cache object that does not maintain more than a set number of folders.
		/// </summary>
		/// <param name="credential">The credential for access.</param>
		/// <param name="instanceCode">The instance for access.</param>
		/// <param name="instanceProperties">Instance properties to include in the cache path.</param>
		/// <returns>The cache.</returns>
		public static XmlCache GetCache(ICredential credential, string instanceCode, IEnumerable<string> instanceProperties)
		{
			return GetCache(CacheRootFolder, credential, instanceCode, instanceProperties);
		}
		
		/// <summary>
		/// Gets a temporary file cache object.
		/// </summary>
		/// <param name="credential">The credential for access.</param>
		/// <param name="instanceCode">The instance for access.</param>
		/// <param name="instanceProperties">Instance properties to include in the cache path.</param>
		/// <returns>The xml cache.</returns>
		/// <remarks>A temporary cache is just the same as any other cache except that it is stored in the location specified by the system. Creating a cache of this type will ensure that all files are cleaned up appropriately when the connection is released.</remarks>
		public static XmlCache GetTemporaryCache(ICredential credential, string instanceCode, IEnumerable<string> instanceProperties)
		{
			// Uses a folder unique to this process, so temporary caches from other processes are
			// never touched.
			return GetCache(tempCacheRootFolder, credential, instanceCode, instanceProperties);
		}
		
		/// <summary>
		/// Clears the temporary file cache object.
		/// </summary>
		/// <param name="credential">The credential for access.</param>
		/// <param name="instanceCode">The instance for access.</param>
		/// <param name="instanceProperties">Instance properties to include in the cache path.</param>
		public static void ClearTemporaryCache(ICredential credential, string instanceCode, IEnumerable<string> instanceProperties)
		{
			var cache = GetCache(tempCacheRootFolder, credential, instanceCode, instanceProperties);
			cache.Clear();
		}

		/// <summary>
		/// Removes all directories that correspond to the instance in the temporary cache. This method should be called when an adapter gets cleaned up or a client disconnects from an online connection.
		/// </summary>
		/// <param name="credential">The credential for access.</param>
		/// <param name="instanceCode">The instance for access.</param>
		public static void ClearTemporaryCaches(ICredential credential, string instanceCode)
		{
			// Guards the path below, which would otherwise resolve to the shared temporary root
			// itself.
			if (string.IsNullOrEmpty(instanceCode))
			{
				throw new ArgumentException("Value can't be null or empty.", "instanceCode");
			}

			try
			{
				var instanceCacheRootFolder = Path.Combine(tempCacheRootFolder, XmlCache.GetInstanceFolderName(credential, instanceCode));
				if (Directory.Exists(instanceCacheRootFolder))
				{
					Directory.Delete(instanceCacheRootFolder, true);
				}
				// Removes the process temp root once no instance folders remain under it, leaving
				// no empty folder behind.
				if (Directory.Exists(tempCacheRootFolder) && Directory.GetDirectories(tempCacheRootFolder).Length == 0)
				{
					Directory.Delete(tempCacheRootFolder, true);
				}
			}
			catch (IOException)
			{
				// If this fails, don't fail the whole operation
			}
		}

		private static XmlCache GetCache(string rootFolder, ICredential credential, string instanceCode, IEnumerable<string> instanceProperties)
		{
			return new XmlCache(rootFolder, credential, instanceCode, instanceProperties, CacheDirectoryDefaultLimit);
		}

		/// <summary>
		/// A new GUID per process start, formatted without hyphens, isolates each run's temporary
		/// files.
		/// </summary>
		private static readonly string tempCacheRootFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Every cache built here keeps at most eight folders.
		/// </summary>
		private const int CacheDirectoryDefaultLimit = 8;
	}
}
