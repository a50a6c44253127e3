/*
 * Resolves the detail fields for a show-details request and runs the query through
 * ShowDetailHelper. The version elements must name exactly one detail-field set, which is looked
 * up in a per-instance cache. On a miss, every detail-field container of the instance is fetched,
 * checked and cached by container id. Export and query times are attached to the result. CleanUp
 * and CleanUpInstance empty the cache wholly or for one instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Common;

using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
    internal class ShowDetailsProcessor
    {
        /// <summary>
        /// Read from the settings the first time a helper is built, then reused for the processor's
        /// life.
        /// </summary>
        private readonly Lazy<int> showDetailsLimit;
        private readonly AdapterSettings adapterSettings;

        /// <summary>
        /// The outer key is the data instance; each inner dictionary maps a container id to that
        /// container's field list.
        /// </summary>
        private readonly ConcurrentDictionary<DataInstance, ConcurrentDictionary<string, Collection<DetailField>>>
            detailFieldInstanceCache =
                new ConcurrentDictionary<DataInstance, ConcurrentDictionary<string, Collection<DetailField>>>();

        public ShowDetailsProcessor(AdapterSettings adapterSettings)
        {
            this.adapterSettings = adapterSettings ?? throw new ArgumentNullException(nameof(adapterSettings));
            showDetailsLimit = new Lazy<int>(() => this.adapterSettings.ShowDetailsLimit);
        }

        public async Task<ShowDetailsResult> GetShowDetailsResult(IPlanningDataProviderFactory dataProviderFactory, ICredential credential, ShowDetailRequest requestData,
            DataInstance dataInstance, CalendarResult calendarResult, ElvaVio.Planning.Client.IRequestCustomization requestCustomization, 
            CancellationToken cancellationToken)
        {
            if (dataProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(dataProviderFactory));
            }

            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (requestData == null)
            {
                throw new ArgumentNullException(nameof(requestData));
            }

            if (requestData.Elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Elements can't be null or empty in request.", nameof(requestData));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Version elements are grouped by DetailFieldsId and one is kept per distinct id;
            // Take(2) is enough to tell none, one and several apart. A null id forms its own group
            // and is caught below, with the element's type and id as detail.
            var detailFieldIds =
                requestData.Elements.OfType<VersionElement>().GroupBy(v => v.DetailFieldsId)
                    .Select(g => g.First()).Take(2).ToArray();
            if (detailFieldIds.Length == 0)
            {
                return new ShowDetailsResult(Strings.DetailFieldsNotDefinedErrorText);
            }

            if (detailFieldIds.Length > 1)
            {
                return new ShowDetailsResult(Strings.DetailFieldsMismatchErrorText);
            }

            var detailFieldId = detailFieldIds[0];
            if (detailFieldId.DetailFieldsId == null)
            {
                return new ShowDetailsResult(Strings.DetailFieldsNotDefinedErrorText, $"Type={detailFieldId.VersionType};Id={(detailFieldId.Id as PlanningElementIdentity).Id}");
            }

            // A new helper, with a new provider that has response caching off, is built on every
            // call.
            var showDetailHelper = new ShowDetailHelper(dataProviderFactory.Create(credential, requestCustomization, cacheResponse:false, 
                                                                                   useVersionedProvider:false, instanceInfo:PlanningInstance.CreateInstanceInfo(dataInstance, requestData.ElementsVersion)),
                                                        this.showDetailsLimit.Value, this.adapterSettings);

            Collection<DetailField> detailFields = null;
            var stopWatch = new Stopwatch();
            var exportDetailFieldsTime = 0L;

            // On a miss every container for the instance is fetched, not just the requested one,
            // so later requests for other sets on the same instance hit the cache.
            if (!this.detailFieldInstanceCache.TryGetValue(dataInstance, out var detailFieldNameCache))
            {
                stopWatch.Start();
                var exportDetailFieldsContainers = await showDetailHelper.GetDetailFields(cancellationToken).ConfigureAwait(false);
                stopWatch.Stop();
                exportDetailFieldsTime = stopWatch.ElapsedMilliseconds;
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation during the fetch returns null and leaves the cache untouched.
                    return null;
                }

                if (exportDetailFieldsContainers == null)
                {
                    return new ShowDetailsResult(Strings.ShowDetailsNotConfiguredMessage);
                }

                detailFieldNameCache = new ConcurrentDictionary<string, Collection<DetailField>>();

                foreach (var exportDetailFieldsContainer in exportDetailFieldsContainers)
                {
                    // A field with both hyperlinks and display names off rejects the whole
                    // response. The throw comes before TryAdd, so nothing is cached and the next
                    // call fetches again.
                    if(exportDetailFieldsContainer.DetailFields.Any(detailField => detailField.EnableHyperlink == false && detailField.UseDisplayName == false))
                    {
                        throw new DataAdapterException(Strings.UnexpectedExceptionMessage);
                    }

                    if (string.Equals(exportDetailFieldsContainer.Id, detailFieldId.DetailFieldsId, StringComparison.Ordinal))
                    {
                        detailFields = exportDetailFieldsContainer.DetailFields;
                    }

                    detailFieldNameCache.TryAdd(exportDetailFieldsContainer.Id,
                        exportDetailFieldsContainer.DetailFields);
                }

                // If a concurrent call added this instance first, TryAdd keeps that entry, and
                // this call still goes on with the fields it just fetched.
                this.detailFieldInstanceCache.TryAdd(dataInstance, detailFieldNameCache);

                if (detailFields == null)
                {
                    return new ShowDetailsResult(Strings.ShowDetailsNotConfiguredMessage);
                }
            }
            else if (!detailFieldNameCache.TryGetValue(detailFieldId.DetailFieldsId, out detailFields))
            {
                return new ShowDetailsResult(Strings.ShowDetailsNotConfiguredMessage);
            }

            // Start resumes the same stopwatch without a reset, so when fields were fetched the
            // "showDetails" figure includes the export time too; on a cache hit,
            // exportDetailFieldsTime stays 0.
            stopWatch.Start();
            var result = await showDetailHelper.GetShowDetailsResult(requestData, dataInstance, calendarResult, detailFields, cancellationToken).ConfigureAwait(false);
            stopWatch.Stop();
            if (result != null)
            {
                result.TimingResults = new[]
                {
                    new KeyValuePair<string, long>("exportDetailFields", exportDetailFieldsTime),
                    new KeyValuePair<string, long>("showDetails", stopWatch.ElapsedMilliseconds)
                };
            }

            return result;
        }

        public void CleanUp()
        {
            this.detailFieldInstanceCache.Clear();
        }

        public void CleanUpInstance(DataInstance dataInstance)
        {
            this.detailFieldInstanceCache.TryRemove(dataInstance, out _);
        }
    }
}
