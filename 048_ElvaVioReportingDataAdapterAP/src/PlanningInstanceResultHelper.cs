/*
 * Turns Planning API instances into effective-date properties for report data instances, and
 * answers per-instance affordance checks. GetInstanceResult indexes the data instances by identity
 * and calls GetEffectiveDate once per API instance. That call adds one effective-date property and
 * stamps the current date onto the matching data instance. The same, now updated, instances are
 * then returned. HasAffordanceAsync fetches an instance's affordance set once through the data
 * provider factory and keeps it in a cache keyed by instance identity, shared by every call on
 * this helper.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.Planning.Client;
    using Instance = ElvaVio.Planning.Client.Instance;
    using ElvaVio.Planning.DataAccess;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Helper to get data instance results for elements.
    /// </summary>
    internal class PlanningInstanceResultHelper
    {
        private readonly IPlanningDataProviderFactory dataProviderFactory;
        /// <summary>
        /// Affordance sets per instance identity. A null set records a fetch that got no successful
        /// response, so later checks for that instance return false without another request. The
        /// dictionary is concurrent because calls may overlap.
        /// </summary>
        private readonly Lazy<ConcurrentDictionary<Identity, HashSet<string>>> affordancesLookup = new Lazy<ConcurrentDictionary<Identity, HashSet<string>>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningInstanceResultHelper"/> class.
        /// </summary>
        /// <param name="dataProviderFactory">Data provider factory.</param>
        public PlanningInstanceResultHelper(
            IPlanningDataProviderFactory dataProviderFactory)
        {
            this.dataProviderFactory = Throw.IfNull(dataProviderFactory, nameof(dataProviderFactory));
        }

        /// <summary>
        /// Processes the effective date of the instance and returns data and instance properties as a results collection.
        /// </summary>
        /// <param name="apiInstances">Collection of API instances.</param>
        /// <param name="dataInstances">Collection of original data instances.</param>
        /// <returns>Data instance result.</returns>
        public static DataInstanceResult GetInstanceResult(IEnumerable<Instance> apiInstances, IEnumerable<DataInstance> dataInstances)
        {
            Throw.IfNull(apiInstances, nameof(apiInstances));
            Throw.IfNull(dataInstances, nameof(dataInstances));

            var instanceProperties = new List<InstanceProperty>();
            // ToDictionary throws if two data instances share an identity. The values are the
            // caller's own objects, so GetEffectiveDate changes them in place.
            Dictionary<Identity, DataInstance> updatedDataInstances = dataInstances.ToDictionary(x => x.Id);

            foreach (Instance apiInstance in apiInstances)
            {
                GetEffectiveDate(apiInstance, instanceProperties, updatedDataInstances);
            }

            return new DataInstanceResult(updatedDataInstances.Values, instanceProperties);
        }

        /// <summary>
        /// Returns false without any request for instances from other adapters and for user
        /// credentials. One fetched set answers every affordance name for that instance, so only
        /// the first call per instance reaches the API.
        /// </summary>
        public async Task<bool> HasAffordanceAsync(PlanningInstance instance, ICredential credential, string affordance)
        {
            Throw.IfNullOrWhiteSpace(affordance, nameof(affordance));

            // It's not a little cloud instance. (PC26, etc.)
            if (instance.DataAdapterId != PlanningAdapter.PlanningAdapterId)
            {
                return false;
            }

            if (credential is UserCredential)
            {
                return false;
            }

            if (this.affordancesLookup.Value.TryGetValue(instance.Id, out var affordances))
            {
                return affordances?.Contains(affordance) ?? false;
            }

            InstanceInfo instanceInfo = new InstanceInfo(PlanningInstance.GetInstanceCode(instance));
            var request = new AffordanceRequest();
            var customization = new PlanningRequestCustomization();
            var df = this.dataProviderFactory.Create(credential, customization, instanceInfo, PlanningRequestType.Default);

            AffordanceResponse response = null;
            try
            {
                response = await df.SubmitAsync(request, CancellationToken.None).ConfigureAwait(false);
            }
            catch (ApiClientException ex)
            {
                Logger.LogExceptionVerbose(ex, "Affordances check was unsuccessful");

                // Only an unauthorized status escapes, as an AuthenticationException. Any other
                // API error leaves response null, which is cached below as a null set.
                if (ex.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new AuthenticationException(ex.Message, ex);
                }
            }
            catch (Exception ex) when (ExceptionFilter.HandleException(ex))
            {
                // Other exceptions that the filter accepts return false without caching anything,
                // so the next call for this instance tries again.
                Logger.LogException(ex, $"An error occurred retrieving affordances for {instanceInfo.InstanceCode}.");

                // Exception occurs, return false for backwards compatibility reasons.
                return false;
            }

            affordances = response?.Success ?? false ? response.Affordances.ToHashSet() : null;
            // If an overlapping call stored a set first, GetOrAdd keeps that one, while this call
            // still answers from the set it fetched.
            this.affordancesLookup.Value.GetOrAdd(instance.Id, affordances);

            return affordances?.Contains(affordance) ?? false;
        }

        private static PlanningInstanceIdentity GetInstanceIdentity(Instance instance)
        {
            return new PlanningInstanceIdentity(instance.Code);
        }

        /// <summary>
        /// Each API instance with effective dates needs a data instance with the same code, because
        /// the dictionary indexer below throws when the key is absent.
        /// </summary>
        private static void GetEffectiveDate(Instance instance, List<InstanceProperty> instanceProperties, Dictionary<Identity, DataInstance> updatedDataInstances)
        {
            if (instance.EffectiveDates.Count == 0 || updatedDataInstances.Count == 0)
            {
                return;
            }

            Identity instanceIdentity = GetInstanceIdentity(instance);
            var instancePropertyValues = new List<InstancePropertyValue>();
            InstancePropertyValue defaultValue = null;

            foreach (EffectiveDate ed in instance.EffectiveDates)
            {
                var instancePropertyValue = new InstancePropertyValue(
                    new InstanceEffectiveDateValueIdentity(ed.DynamicDateId, ed.Date),
                    ed.Label,
                    ed.Date,
                    ed.IsDefault);

                // When several dates are flagged default, the last one wins, since each overwrites
                // defaultValue.
                if (instancePropertyValue.IsDefault)
                {
                    defaultValue = instancePropertyValue;
                }

                instancePropertyValues.Add(instancePropertyValue);
            }

            // Falls back to the first date when none is flagged. Example: A, B (default), C gives
            // B; A, B, C with no flag gives A.
            var currentEffectiveDateValue = defaultValue?.Identity ?? instancePropertyValues.FirstOrDefault()?.Identity;
            if (currentEffectiveDateValue != null)
            {
                // "Current" effective date value for each instances.
                updatedDataInstances[instanceIdentity]
                    .SetPropertyValue(currentEffectiveDateValue);
            }

            // The property lists every effective date of the instance, not only the current one.
            var instanceProperty = new InstanceProperty(
                PlanningInstancePropertyIdentity.EffectiveDateIdentity,
                Strings.InstanceEffectiveDatePropertyName,
                instanceIdentity,
                instancePropertyValues);

            instanceProperties.Add(instanceProperty);
        }
    }
}
