/*
 * Holds the request's global defaults grouped by type and tracks, per axis, which defaulted types
 * are registered and which were later unregistered. It also keeps a set of types that may not be
 * unregistered. RegisterAxisType copies a type's defaults into the axis map. UnregisterType hides
 * that type from GetTypesUsedOnAxis unless it was marked required beforehand. HasDefaultsMatch
 * compares identities against the registered copy. The maps are created lazily, so every reader
 * treats a missing map as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class DefaultsData : IResultDefaultsData
    {
        /// <summary>
        /// Null when the request lists no restricted types, in which case IsRestrictedType returns
        /// false for every type.
        /// </summary>
        private readonly HashSet<ReportElementType> restrictedTypes;

        private Dictionary<int, HashSet<ReportElementType>> axisUnregisteredTypes;
        private Dictionary<int, Dictionary<ReportElementType, HashSet<ReportElementIdentity>>> axisTypesLookup;
        private HashSet<ReportElementType> cantUnregisterTypes;

        public DefaultsData(ReportRequest request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            DefaultSets = request.GlobalDefaults.ToLookup(e => e.ElementType);
            ExcludeDefaultsInResult = request.ExcludeDefaultsInResult;
            this.restrictedTypes = request.RequestProperties.RestrictedTypes.Any() ?
                new HashSet<ReportElementType>(request.RequestProperties.RestrictedTypes) : null;
        }

        public ILookup<ReportElementType, ReportElementIdentity> DefaultSets { get; }

        public bool ExcludeDefaultsInResult { get; }

        public bool IsRestrictedType(ReportElementType type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return this.restrictedTypes?.Contains(type) ?? false;
        }

        public IEnumerable<ReportElementType> GetTypesUsedOnAxis(int axisId)
        {
            if (this.axisTypesLookup is null || !this.axisTypesLookup.TryGetValue(axisId, out Dictionary<ReportElementType, HashSet<ReportElementIdentity>> types))
            {
                return Enumerable.Empty<ReportElementType>();
            }

            if (this.axisUnregisteredTypes is null || !this.axisUnregisteredTypes.TryGetValue(axisId, out HashSet<ReportElementType> unregisteredTypes))
            {
                return types.Keys;
            }

            // Except also drops duplicates. An axis whose registered types were all unregistered
            // yields an empty sequence.
            return types.Keys.Except(unregisteredTypes);
        }

        public IEnumerable<ReportElementIdentity> GetDefaultsOfType(ReportElementType type)
        {
            Throw.IfNull(type, nameof(type));

            return this.DefaultSets[type];
        }

        public void UnregisterType(int axisId, PlanningElementType type)
        {
            Throw.IfNull(type, nameof(type));
            
            // A required type is kept only if it was marked before this call, because marking it
            // later does not undo an earlier unregistration.
            if (this.cantUnregisterTypes?.Contains(type) ?? false)
            {
                return;
            }

            if (this.axisUnregisteredTypes is null)
            {
                this.axisUnregisteredTypes = new Dictionary<int, HashSet<ReportElementType>>();
            }

            this.axisUnregisteredTypes.GetOrAdd(axisId, _ => new HashSet<ReportElementType>()).Add(type);
        }

        public void AddRequiredRegisteredType(PlanningElementType type)
        {
            Throw.IfNull(type, nameof(type));

            if (this.cantUnregisterTypes is null)
            {
                this.cantUnregisterTypes = new HashSet<ReportElementType>();
            }

            this.cantUnregisterTypes.Add(type);
        }

        public bool IsRequiredRegisteredType(PlanningElementType type)
        {
            return type != null && this.cantUnregisterTypes?.Contains(type) == true;
        }

        public bool HasDefaultsMatch(int axisId, PlanningElementType type, IEnumerable<ReportElementIdentity> identities)
        {
            if (this.axisTypesLookup is null || !this.axisTypesLookup.TryGetValue(axisId, out Dictionary<ReportElementType, HashSet<ReportElementIdentity>> defaults))
            {
                return false;
            }

            // The comparison is set-based, so defaults {A, B} match the input B, A, A.
            // Unregistration is not checked here, so an unregistered type can still match.
            return defaults?.Count > 0 && defaults.TryGetValue(type, out HashSet<ReportElementIdentity> values) && values.SetEquals(identities);
        }

        public void RegisterAxisType(int axisId, ReportElementType type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // The lookup yields an empty sequence for a type with no global defaults. Such types
            // are never recorded, so they never appear on an axis or match.
            IEnumerable<ReportElementIdentity> axisDefaults = this.DefaultSets[type];
            if (!axisDefaults.Any())
            {
                return;
            }

            if (this.axisTypesLookup is null)
            {
                this.axisTypesLookup = new Dictionary<int, Dictionary<ReportElementType, HashSet<ReportElementIdentity>>>();
            }

            // Dictionary.Add throws on a duplicate key, so registering the same type twice for one
            // axis fails.
            this.axisTypesLookup
                .GetOrAdd(axisId, _ => new Dictionary<ReportElementType, HashSet<ReportElementIdentity>>())
                .Add(type, new HashSet<ReportElementIdentity>(axisDefaults));
        }
    }
}
