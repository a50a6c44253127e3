/*
 * Hands out PlanningElementType instances for entity kinds, keeping one static instance for each
 * of the six built-in kinds and building new ones for dimensions and attributes. The first Create
 * overload returns the shared built-ins through the virtual properties and names the other kinds
 * from resource strings. The second overload always builds a new instance with the caller's name
 * and restriction flag. Subclasses can narrow the accepted kinds through IsEntitySupported and
 * change the adapter id through GetAdapterId. The names in BuiltInTypes are the ones
 * PlanningElementProvider reserves when it checks for clashing type names.
 */
using ElvaVio.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.AP {
    public class PlanningElementTypeFactory : IPlanningElementTypeFactory {

        /// <summary>
        /// The static built-ins use this constant directly, so overriding GetAdapterId affects only
        /// instances built inside Create.
        /// </summary>
        private const int AdapterId = 2;

        /// <summary>
        /// Static initializers run in textual order, so the names, set infos and shared properties
        /// must stay above the built-in instances that use them.
        /// </summary>
        private static readonly string accountEntityTypeName = Strings.AccountEntityTypeName;
        private static readonly string currencyEntityTypeName = Strings.CurrencyEntityTypeName;
        private static readonly string levelEntityTypeName = Strings.LevelEntityTypeName;
        private static readonly string timeEntityTypeName = Strings.TimeEntityTypeName;
        private static readonly string versionEntityTypeName = Strings.VersionEntityTypeName;
        private static readonly string accountAttributeEntityTypeName = Strings.AccountAttributeEntityTypeName;
        private static readonly string dimensionEntityTypeName = Strings.DimensionEntityTypeName;
        private static readonly string dimensionAttributeEntityTypeName = Strings.DimensionAttributeEntityTypeName;
        private static readonly string levelAttributeEntityTypeName = Strings.LevelAttributeEntityTypeName;
        private static readonly string contextEntityTypeName = Strings.ContextEntityTypeName;
        /// <summary>
        /// These infos are separate objects from the ones in PlanningElementType, each with its own
        /// Guid. Built-ins from this factory and from PlanningElementType's static properties
        /// therefore carry different required-set infos.
        /// </summary>
        private static readonly RequiredElementTypeSetInfo accountTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.RequiredTypeAccountMustBeDefined);
        private static readonly RequiredElementTypeSetInfo timeTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.RequiredTypeTimeMustBeDefined);

        /// <summary>
        /// One object is shared by the currency and context built-ins, so any change to it shows on
        /// both.
        /// </summary>
        private static readonly ReportElementTypeProperties onePerCoordinateProperties = new ReportElementTypeProperties() { PreventMultiplePerCoordinate = true };
        private static readonly PlanningElementType accountType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Account), accountEntityTypeName, accountTypeSetInfo, AdapterId);
        private static readonly PlanningElementType currencyType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Currency), currencyEntityTypeName, AdapterId , onePerCoordinateProperties);
        private static readonly PlanningElementType levelType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Level), levelEntityTypeName, adapterId: AdapterId);
        private static readonly PlanningElementType timeType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Time), timeEntityTypeName, timeTypeSetInfo, adapterId: AdapterId);
        private static readonly PlanningElementType versionType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Version), versionEntityTypeName, adapterId: AdapterId);
        private static readonly PlanningElementType contextType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Context), contextEntityTypeName, AdapterId, onePerCoordinateProperties);

        /// <inheritdoc/>
        public virtual PlanningElementType AccountElementType => accountType;

        /// <inheritdoc/>
        public virtual PlanningElementType CurrencyElementType => currencyType;

        /// <inheritdoc/>
        public virtual PlanningElementType LevelElementType => levelType;

        /// <inheritdoc/>
        public virtual PlanningElementType TimeElementType => timeType;

        /// <inheritdoc/>
        public virtual PlanningElementType VersionElementType => versionType;

        /// <inheritdoc/>
        public virtual PlanningElementType ContextElementType => contextType;

        /// <inheritdoc/>
        virtual public IEnumerable<PlanningElementType> BuiltInTypes { get; } = new PlanningElementType[] {
            accountType,
            timeType,
            levelType,
            versionType,
            currencyType,
            contextType
        };

        /// <inheritdoc/>
        public PlanningElementType Create(EntityType entityType, string entityId) {
            // An unsupported kind returns null before any instance is looked up or built.
            if (!this.IsEntitySupported(entityType)) {
                return null;
            }

            string typeName;
            RequiredElementTypeSetInfo requiredElementTypeSetInfo = null;
            // Built-in kinds return the virtual properties and ignore entityId, so overriding one
            // of those properties changes what this returns.
            switch (entityType) {
                case EntityType.Account:
                    return this.AccountElementType;
                case EntityType.Context:
                    return this.ContextElementType;
                case EntityType.Currency:
                    return this.CurrencyElementType;
                case EntityType.Level:
                    return this.LevelElementType;
                case EntityType.Version:
                    return this.VersionElementType;
                case EntityType.Time:
                    return this.TimeElementType;
                // Only account attributes carry the account required-set info. typeName is
                // assigned on every path that reaches the construction below.
                case EntityType.AccountAttribute:
                    typeName = accountAttributeEntityTypeName;
                    requiredElementTypeSetInfo = accountTypeSetInfo;
                    break;
                case EntityType.Dimension:
                    typeName = dimensionEntityTypeName;
                    break;
                case EntityType.DimensionAttribute:
                    typeName = dimensionAttributeEntityTypeName;
                    break;
                case EntityType.LevelAttribute:
                    typeName = levelAttributeEntityTypeName;
                    break;
                default:
                    return null;
            }

            // Each call makes a new instance for the four user-defined kinds, holding entityId and
            // the id from GetAdapterId. None of them gets type properties, so none is restricted.
            var typeIdentity = new PlanningElementTypeIdentity(entityType, entityId);
            if (requiredElementTypeSetInfo != null)
            {
                return new PlanningElementType(typeIdentity, typeName, requiredElementTypeSetInfo, this.GetAdapterId());
            }
            
            return new PlanningElementType(typeIdentity, typeName, this.GetAdapterId());
        }

        /// <inheritdoc/>
        public PlanningElementType Create(EntityType entityType, string entityId, string name, bool isRestricted) {
            // An unsupported kind returns null here too, before any properties are built.
            if (!this.IsEntitySupported(entityType)) {
                return null;
            }

            RequiredElementTypeSetInfo requiredTypeInfo;
            bool preventMultiplePerCoordinate = false;
            // Account and account attributes share the account info, and Time gets the time info.
            // Currency and Context get no info but allow one element per coordinate. Level,
            // Version, Dimension and the other attribute kinds get neither.
            switch (entityType) {
                case EntityType.Account:
                case EntityType.AccountAttribute:
                    requiredTypeInfo = accountTypeSetInfo;
                    break;
                case EntityType.Time:
                    requiredTypeInfo = timeTypeSetInfo;
                    break;
                case EntityType.Currency:
                case EntityType.Context:
                    requiredTypeInfo = null;
                    preventMultiplePerCoordinate = true;
                    break;
                default:
                    requiredTypeInfo = null;
                    break;
            }

            // Restriction travels in the properties rather than through the isRestricted
            // constructor. Every call, built-in kinds included, makes a new instance and a new
            // properties object.
            var typeProperties = new ReportElementTypeProperties()
            { IsRestricted = isRestricted, PreventMultiplePerCoordinate = preventMultiplePerCoordinate };
            if (requiredTypeInfo != null) {
                return new PlanningElementType(
                    identity: new PlanningElementTypeIdentity(entityType, entityId),
                    name: name,
                    adapterId: this.GetAdapterId(),
                    requiredTypeInfo: requiredTypeInfo,
                    typeProperties: typeProperties
                );
            }

            return new PlanningElementType(
                identity: new PlanningElementTypeIdentity(entityType, entityId),
                name: name,
                adapterId: this.GetAdapterId(),
                typeProperties: typeProperties
            );
        }

        /// <inheritdoc/>
        public virtual int GetAdapterId() {
            // Virtual so subclasses can report another id; PlanningElementType compares the id it
            // receives with the financial adapter id to choose its labels.
            return AdapterId;
        }

        /// <summary>
        /// The default accepts every kind; both Create overloads return null for any kind an
        /// override rejects.
        /// </summary>
        protected virtual bool IsEntitySupported(EntityType entityType) {
            return true;
        }
    }
}
