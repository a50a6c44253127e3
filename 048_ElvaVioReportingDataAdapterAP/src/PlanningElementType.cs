/*
 * Describes each planning entity kind as a report element type: account, time, level, version,
 * currency, context, and user-defined dimensions and attributes. For each kind it decides the
 * label set, sort rank, grouping, exploration requirement and one-per-coordinate rule. Six shared
 * static instances cover the built-in kinds. GetElementType returns one of those, or builds a
 * fresh placeholder-named instance for dimension and attribute kinds. Every constructor chains
 * down to the one taking type properties, which picks financial or planning labels by adapter id
 * and fixes the sort order once. The outer constructors then add restriction or required-set info.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// The reporting element type for all planning type elements (time, account, etc.).  Includes support
    /// for labels.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay, nq}")]
    public class PlanningElementType : ReportElementType {

        /// <summary>
        /// Chosen once in the constructor from both the adapter id and the entity kind, then
        /// returned unchanged by SupportedLabels.
        /// </summary>
        private readonly IEnumerable<ReportElementLabelDefinition> supportedLabels;
        /// <summary>
        /// Cached from GetSortOrder at construction, so SortOrder never recomputes it.
        /// </summary>
        private readonly int sortOrder;

        /// <summary>
        /// Static field initializers run in textual order, so these names and the set infos below
        /// must stay above the static properties that read them. If moved below, the properties
        /// would be built with null names, and PlanningElementTypeFor would throw.
        /// </summary>
        private static readonly string accountEntityTypeName = Strings.AccountEntityTypeName;
        private static readonly string currencyEntityTypeName = Strings.CurrencyEntityTypeName;
        private static readonly string levelEntityTypeName = Strings.LevelEntityTypeName;
        private static readonly string timeEntityTypeName = Strings.TimeEntityTypeName;
        private static readonly string contextEntityTypeName = Strings.ContextEntityTypeName;
        private static readonly string versionEntityTypeName = Strings.VersionEntityTypeName;
        /// <summary>
        /// Each info gets its Guid from Guid.NewGuid when the class is initialized, so the value
        /// differs from one process run to the next. Account attribute types reuse the account
        /// info; Time has its own.
        /// </summary>
        private static readonly RequiredElementTypeSetInfo accountTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.RequiredTypeAccountMustBeDefined);
        private static readonly RequiredElementTypeSetInfo timeTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.RequiredTypeTimeMustBeDefined);

        /// <summary>
        /// Account and Time use the internal constructor that attaches a required-set info.
        /// Currency, Level, Version and Context go through PlanningElementTypeFor. All six pass
        /// adapter id 2.
        /// </summary>
        public static PlanningElementType AccountElementType { get; } =
            new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Account), accountEntityTypeName, accountTypeSetInfo, adapterId: 2);

        /// <summary>
        /// Currency and Context come out of PlanningElementTypeFor with
        /// PreventMultiplePerCoordinate set; Level and Version get no type properties.
        /// </summary>
        public static PlanningElementType CurrencyElementType { get; } =
            PlanningElementTypeFor(EntityType.Currency, currencyEntityTypeName, 2);

        public static PlanningElementType LevelElementType { get; } =
            PlanningElementTypeFor(EntityType.Level, levelEntityTypeName, 2);

        public static PlanningElementType TimeElementType { get; } =
            new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Time), timeEntityTypeName, timeTypeSetInfo, adapterId: 2);

        public static PlanningElementType VersionElementType { get; } =
            PlanningElementTypeFor(EntityType.Version, versionEntityTypeName, adapterId: 2);

        public static PlanningElementType ContextElementType { get; } =
            PlanningElementTypeFor(EntityType.Context, contextEntityTypeName, adapterId: 2);

        /// <summary>
        /// IsRestricted is set only after the chained constructor finishes, which was given null
        /// type properties.
        /// </summary>
        public PlanningElementType(PlanningElementTypeIdentity identity, string name, bool isRestricted, int adapterId)
            : this(identity, name, adapterId, null) {
            this.IsRestricted = isRestricted;
        }

        /// <summary>
        /// All other constructors end here. The base receives identity before the null check below
        /// runs. The label builders and GetSortOrder read this.Id rather than the parameter, so
        /// they must run after the base constructor.
        /// </summary>
        public PlanningElementType(PlanningElementTypeIdentity identity, string name, int adapterId, ReportElementTypeProperties typeProperties)
            : base(identity, name, typeProperties) {
            Throw.IfNull(identity, nameof(identity));

            // An adapter id equal to FinancialAdapter.FinancialAdapterId gets the financial label
            // set, the only one carrying ReferenceId; any other id gets the planning set.
            if (adapterId == Financial.FinancialAdapter.FinancialAdapterId) {
                this.supportedLabels = this.GetFinancialLabelDefinitions(adapterId, identity);
            } else {
                this.supportedLabels = this.GetPlanningLabelDefinitions(adapterId, identity);
            }

            // Computed here rather than on each SortOrder read; it depends on Id, which is fixed
            // once construction ends.
            this.sortOrder = GetSortOrder();

            // "Select only one" filtering is the default
            this.RestrictMultipleOnSetValues = identity.EntityType == EntityType.Version;
        }

        /// <summary>
        /// Throw.IfNull rejects a null info, so this path always leaves RequiredTypeSetInfo
        /// non-null.
        /// </summary>
        public PlanningElementType(PlanningElementTypeIdentity identity, string name, int adapterId, RequiredElementTypeSetInfo requiredTypeInfo, ReportElementTypeProperties typeProperties)
            : this(identity, name, adapterId, typeProperties) {
            this.RequiredTypeSetInfo = Throw.IfNull(requiredTypeInfo, nameof(requiredTypeInfo));
        }


        /// <summary>
        /// Same as the restricted overload with isRestricted false and no type properties.
        /// </summary>
        public PlanningElementType(PlanningElementTypeIdentity identity, string name, int adapterId) : this(identity, name, false, adapterId) { }

        /// <summary>
        /// Used by the static Account and Time instances and by GetElementType for account
        /// attributes. It passes no type properties.
        /// </summary>
        internal PlanningElementType(PlanningElementTypeIdentity identity, string name, RequiredElementTypeSetInfo requiredTypeInfo, int adapterId)
            : this(identity, name, adapterId, requiredTypeInfo, null) { }

        /// <summary>
        /// Rejects null or empty names, so it depends on the static name fields being initialized
        /// first. Context and Currency each get their own new properties object with
        /// PreventMultiplePerCoordinate true. Other kinds get no properties and are not restricted.
        /// </summary>
        private static PlanningElementType PlanningElementTypeFor(EntityType entityType, string name, int adapterId) {
            Throw.IfNullOrEmpty(name, nameof(name));
            var id = new PlanningElementTypeIdentity(entityType);
            if (entityType == EntityType.Context || entityType == EntityType.Currency) {
                return new PlanningElementType(id, name, adapterId, new ReportElementTypeProperties() { PreventMultiplePerCoordinate = true });
            }
            return new PlanningElementType(id, name, adapterId);
        }

        /// <summary>
        /// Gets the planning element type for the specified entity type.
        /// </summary>
        /// <param name="entityType">The entity type.  This will determine the element type that is returned.</param>
        /// <param name="entityId">The entity id associated with the type id (generally only useful for attribute entities).</param>
        public static PlanningElementType GetElementType(EntityType entityType, string entityId) {
            // Built-in kinds return the shared static instances and ignore entityId, so every
            // caller gets the same object per kind.
            switch (entityType) {
                case EntityType.Account:
                    return AccountElementType;
                case EntityType.Currency:
                    return CurrencyElementType;
                case EntityType.Level:
                    return LevelElementType;
                case EntityType.Version:
                    return VersionElementType;
                // Each call builds a new instance carrying entityId and the placeholder name
                // "##NotSet##". Only account attributes get the account required-set info.
                case EntityType.AccountAttribute:
                    return new PlanningElementType(
                        identity: new PlanningElementTypeIdentity(entityType, entityId),
                        name: "##NotSet##",
                        requiredTypeInfo: PlanningElementType.accountTypeSetInfo,
                        adapterId: 2
                    );
                // Dimension and the other two attribute kinds get no required-set info. Any kind
                // not listed, such as EntityType.None, falls to the default and yields null.
                case EntityType.Dimension:
                case EntityType.DimensionAttribute:
                case EntityType.LevelAttribute:
                    return new PlanningElementType(
                        identity: new PlanningElementTypeIdentity(entityType, entityId),
                        name: "##NotSet##",
                        adapterId: 2
                    );
                case EntityType.Time:
                    return TimeElementType;
                case EntityType.Context:
                    return ContextElementType;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Identifies whether the type is required to be explored to generate a valid report.
        /// </summary>
        /// <remarks>
        /// Returns true if and only if the ElementType is one of Account, Level, Context, or Version.
        /// </remarks>
        public override bool IsRequiredToExplore {
            get {
                // This is a direct cast, so an Id that is not a PlanningElementTypeIdentity throws
                // InvalidCastException here, unlike in KnownElementType.
                var entityType = ((PlanningElementTypeIdentity)this.Id).EntityType;
                switch (entityType) {
                    case EntityType.Account:
                    case EntityType.Level:
                    case EntityType.Context:
                    case EntityType.Version:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets the type of element this type represents.
        /// </summary>
        public override KnownElementType KnownElementType {
            get {
                // Uses as with an EntityType.None fallback, so an identity of another class maps
                // to Regular instead of throwing.
                var entityType = (this.Id as PlanningElementTypeIdentity)?.EntityType ?? EntityType.None;
                switch (entityType) {
                    case EntityType.Time:
                        return KnownElementType.Time;
                    case EntityType.Context:
                        return KnownElementType.Context;
                    default:
                        return KnownElementType.Regular;
                }
            }
        }

        /// <summary>
        /// Gets the anonymized name to use for the element type when the report is anonymized.
        /// </summary>
        public override string AnonymizedName {
            get {
                // Only user-defined kinds get a fixed generic word; built-in kinds keep Name
                // unchanged.
                switch (((PlanningElementTypeIdentity)this.Id).EntityType) {
                    case EntityType.Dimension:
                        return "Dimension";
                    case EntityType.DimensionAttribute:
                        return "DimensionAttribute";
                    case EntityType.AccountAttribute:
                        return "AccountAttribute";
                    case EntityType.LevelAttribute:
                        return "LevelAttribute";
                    default:
                        return this.Name;
                }
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<ReportElementLabelDefinition> SupportedLabels => this.supportedLabels;

        /// <summary>
        /// Identifies whether planning element instances can be grouped together into groups.
        /// </summary>
        /// <remarks>
        /// We don't support grouping of Contexts and Times.
        /// </remarks>
        public override bool CanGroup {
            get {
                // Every kind other than these two, attributes included, reports that it can group.
                EntityType entityType = ((PlanningElementTypeIdentity)this.Id).EntityType;
                return entityType != EntityType.Context && entityType != EntityType.Time;
            }
        }

        public override string GetLabelDisplayName(int id) {
            // The int is cast to LabelId; ids without a case here, including values outside the
            // enum, go to the base implementation.
            switch ((LabelId)id) {
                case LabelId.DisplayName:
                    return Strings.DisplayNameLabel;
                case LabelId.Code:
                    return Strings.CodeLabel;
                case LabelId.Name:
                    return Strings.NameLabel;
                case LabelId.ShortName:
                    return Strings.ShortNameLabel;
                case LabelId.StartDate:
                    return Strings.LabelStartDate;
                case LabelId.EndDate:
                    return Strings.LabelEndDate;
                case LabelId.ContraAccountIndicator:
                    return Strings.ContraAccountIndicatorLabel;
                case LabelId.ReferenceId:
                    return Strings.ReferenceIdLabel;
                default:
                    break;
            }
            return base.GetLabelDisplayName(id);
        }

        public override string GetLabelIdentifier() {
            // Uses the enum's numeric value: a kind whose value is 7 with entity id "12" gives
            // "7-12", and the same kind without an entity id gives "7". Renumbering EntityType
            // therefore changes these identifiers.
            PlanningElementTypeIdentity typeIdentity = (PlanningElementTypeIdentity)this.Id;
            int typeId = (int)typeIdentity.EntityType;
            return typeIdentity.HasEntityId ? string.Format("{0}-{1}", typeId, typeIdentity.EntityId) : string.Format("{0}", typeId);
        }

        /// <inheritdoc />
        public override int SortOrder {
            get {
                return this.sortOrder;
            }
        }

        /// <summary>
        /// Called from the constructor. Built-in kinds rank 1 to 6, ahead of the four user-defined
        /// kinds at 7 to 10. Identities of another class, and unlisted kinds, take base.SortOrder
        /// as it stands at construction.
        /// </summary>
        private int GetSortOrder() {
            if (!(this.Id is PlanningElementTypeIdentity id)) {
                return base.SortOrder;
            }

            switch (id.EntityType) {
                case EntityType.Account:
                    return 1;
                case EntityType.Time:
                    return 2;
                case EntityType.Context:
                    return 3;
                case EntityType.Level:
                    return 4;
                case EntityType.Version:
                    return 5;
                case EntityType.Currency:
                    return 6;
                case EntityType.AccountAttribute:
                    return 7;
                case EntityType.LevelAttribute:
                    return 8;
                case EntityType.DimensionAttribute:
                    return 9;
                case EntityType.Dimension:
                    return 10;
                default:
                    // feed typed entities get default values that are defined in the base class
                    // any new entities defined in this adapter many require updating this method.
                    return base.SortOrder;
            }
        }

        /// <summary>
        /// Builds three definitions up front and returns the subset for the kind, always with Code
        /// first. Attribute kinds and unlisted kinds fall to base.SupportedLabels, so they get no
        /// ReferenceId here.
        /// </summary>
        private IEnumerable<ReportElementLabelDefinition> GetFinancialLabelDefinitions(int adapterId, PlanningElementTypeIdentity identity) {
            ReportElementLabelDefinition codeDefinition = new ReportElementLabelDefinition((int)LabelId.Code, adapterId, this.Id);
            ReportElementLabelDefinition referenceIdDefinition = new ReportElementLabelDefinition((int)LabelId.ReferenceId, adapterId, this.Id);
            ReportElementLabelDefinition nameDefinition = new ReportElementLabelDefinition((int)LabelId.Name, adapterId, this.Id);
            switch (identity.EntityType) {
                case EntityType.Account:
                    return new[] { codeDefinition, nameDefinition, referenceIdDefinition };
                case EntityType.Currency:
                    return new[] { codeDefinition, nameDefinition, referenceIdDefinition };
                case EntityType.Dimension:
                case EntityType.Level:
                    ReportElementLabelDefinition shortNameDefinition = new ReportElementLabelDefinition((int)LabelId.ShortName, adapterId, this.Id);
                    return new[] { codeDefinition, shortNameDefinition, referenceIdDefinition };
                case EntityType.Version:
                case EntityType.Context:
                    return new[] { codeDefinition, referenceIdDefinition };
                case EntityType.Time:
                    return new[] { codeDefinition, referenceIdDefinition };
                default:
                    return base.SupportedLabels;
            }
        }

        /// <summary>
        /// Dimension, Level and the attribute kinds lead with DisplayName, and Account alone adds
        /// ContraAccountIndicator. Version, Context and Time offer only Code. No array here
        /// includes ReferenceId or the date labels.
        /// </summary>
        private IEnumerable<ReportElementLabelDefinition> GetPlanningLabelDefinitions(int adapterId, PlanningElementTypeIdentity identity) {
            ReportElementLabelDefinition codeDefinition = new ReportElementLabelDefinition((int)LabelId.Code, adapterId, this.Id);
            ReportElementLabelDefinition displayNameDefinition = new ReportElementLabelDefinition((int)LabelId.DisplayName, adapterId, this.Id);
            ReportElementLabelDefinition nameDefinition = new ReportElementLabelDefinition((int)LabelId.Name, adapterId, this.Id);

            switch (identity.EntityType) {
                case EntityType.Account: {
                        ReportElementLabelDefinition contraAccountIndicatorDefinition = new ReportElementLabelDefinition((int)LabelId.ContraAccountIndicator, adapterId, this.Id);
                        return new[] { codeDefinition, nameDefinition, contraAccountIndicatorDefinition };
                    }

                case EntityType.Currency:
                    return new[] { codeDefinition, nameDefinition };

                case EntityType.Dimension:
                case EntityType.Level: {
                        ReportElementLabelDefinition shortNameDefinition = new ReportElementLabelDefinition((int)LabelId.ShortName, adapterId, this.Id);
                        return new[] { displayNameDefinition, codeDefinition, shortNameDefinition, nameDefinition };
                    }

                case EntityType.AccountAttribute:
                case EntityType.DimensionAttribute:
                case EntityType.LevelAttribute:
                    return new[] { displayNameDefinition, codeDefinition, nameDefinition };

                case EntityType.Version:
                case EntityType.Context:
                    return new[] { codeDefinition };

                case EntityType.Time:
                    return new[] { codeDefinition };

                default:
                    return base.SupportedLabels;
            }
        }

        /// <summary>
        /// Shows "Region (Dimension/5)" for a type named Region with entity id "5". Without an
        /// entity id it shows only the name and the bare kind.
        /// </summary>
        private string DebuggerDisplay {
            get {
                var pet = this.Id as PlanningElementTypeIdentity;
                return string.Format("{0} ({1}{2})", this.Name, pet.EntityType, pet.HasEntityId ? "/" + pet.EntityId : string.Empty);
            }
        }

    }
}
