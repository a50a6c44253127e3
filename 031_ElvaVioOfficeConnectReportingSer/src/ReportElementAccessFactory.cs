/*
 * Builds and caches one IReportElementAccess per DataInstance. Without ensureLatest, an entry
 * already in the dictionary is returned directly. Otherwise the call takes a per-instance async
 * lock, tries the optional cache (unless ensureLatest is set), falls back to
 * ElementDataAdapterClient, and stores the wrapped result. A per-instance CancellationTokenSource
 * lets CleanUp cancel loads in progress. A subscription to the cache's ElementsLoaded event
 * removes an instance's entry when the cache reports it loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	internal sealed class ReportElementAccessFactory
	{
		#region Fields

		/// <summary>
		/// May be null, and every use below checks for that first.
		/// </summary>
		private IDataAccessCache cache;
		private readonly KeyedAsyncLock<DataInstance> locks = new KeyedAsyncLock<DataInstance>();
		private readonly ConcurrentDictionary<DataInstance, IReportElementAccess> elementAccess = new ConcurrentDictionary<DataInstance, IReportElementAccess>();
		private readonly ConcurrentDictionary<DataInstance, CancellationTokenSource> cancellationTokens = new ConcurrentDictionary<DataInstance, CancellationTokenSource>();
		private readonly ElementDataAdapterClient elementClient;
		/// <summary>
		/// Set after subscribing to cache.ElementsLoaded, so that CleanUp knows it has to
		/// unsubscribe.
		/// </summary>
		private bool listeningToCacheChanges;

		#endregion

		#region Constructors

		public ReportElementAccessFactory(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecuter, IDataAccessCache cache)
		{
			this.cache = cache;
			elementClient 
				= new ElementDataAdapterClient(
					Throw.IfNull(adapterAccessor, nameof(adapterAccessor)),
					Throw.IfNull(actionExecuter, nameof(actionExecuter)));
		}

		#endregion

		#region Functions: public

		public async Task<IReportElementAccess> Create(DataInstance instance, ConnectionInfo connectionInfo, bool ensureLatest)
        {
        	Throw.IfNull(instance, nameof(instance));
        	Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// Fast path without the lock. With ensureLatest it is skipped, so a reload always
			// happens.
			if (!ensureLatest && elementAccess.TryGetValue(instance, out var cachedElementAccess))
        		return cachedElementAccess;

			using (await locks.LockAsync(instance).ConfigureAwait(false))
			{
				ReportElementResult elementResult = null;
				// This local shadows the field, which is therefore written below as
				// this.elementAccess.
				IReportElementAccess elementAccess = null;

				// A forced reload skips the cache and goes straight to the adapter.
				if (!ensureLatest && cache != null)
                {
                    elementResult = await cache.GetElementsAsync(instance).ConfigureAwait(false);
                    // The cache event is subscribed to only once a cache lookup has actually
                    // returned elements.
                    if (elementResult != null && !listeningToCacheChanges)
                    {
                        cache.ElementsLoaded += OnElementsLoaded;
                        listeningToCacheChanges = true;
                    }
                }

				// One token source per instance, reused by later calls until CleanUp cancels and
				// removes it.
				var cancellationToken = cancellationTokens.GetOrAdd(instance, _ => new CancellationTokenSource()).Token;
				// The adapter is called only when the cache was skipped or returned null.
				elementResult = elementResult
					?? (elementResult = await elementClient.GetElementsAsync(instance, connectionInfo, cancellationToken).ConfigureAwait(false));
				// A null result, such as a failed credential check, returns null and leaves any
				// earlier entry for this instance in place.
				if (elementResult == null)
					return null;

				// If CleanUp cancelled while the load ran, this throws instead of storing a result
				// in dictionaries that are being cleared.
				cancellationToken.ThrowIfCancellationRequested();
				elementAccess = new ReportElementAccess(elementResult);
				this.elementAccess[instance] = elementAccess;

				return elementAccess;
			}
        }

		public async Task CleanUp()
		{
			// Cancelling first makes loads that hold an instance lock stop at the cancellation
			// check and release the lock that the removal below waits for.
			foreach (var kvp in cancellationTokens)
				kvp.Value.Cancel();

			// Instances from both dictionaries are merged and de-duplicated, so each instance is
			// locked and cleared exactly once.
			await Task.WhenAll(
				cancellationTokens.Keys.Concat(elementAccess.Keys).Distinct().Select(async instance =>
				{
					using (await locks.LockAsync(instance).ConfigureAwait(false))
					{
						elementAccess.TryRemove(instance, out IReportElementAccess _);
						cancellationTokens.TryRemove(instance, out CancellationTokenSource _);
					}
				})).ConfigureAwait(false);

			if (listeningToCacheChanges && cache != null)
				cache.ElementsLoaded -= OnElementsLoaded;
		}

		private void OnElementsLoaded(object sender, ElementsLoadedEventArgs e)
		{
			// After removal, the next Create without ensureLatest misses the fast path and reads
			// the cache again under the lock.
			elementAccess.Remove(e.DataInstance, out IReportElementAccess _);
		}

		#endregion
	} // ReportElementAccessFactory

	#endregion
}
