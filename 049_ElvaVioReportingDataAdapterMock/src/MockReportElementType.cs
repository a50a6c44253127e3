/*
 * Provides a test report element type whose behaviour comes from the EntityType held by its
 * MockReportElementTypeIdentity. Most overrides read that entity type back from Id and turn it
 * into a flag, a sort rank, a known-type category or an exposed name, while the supported labels
 * stay fixed to Name and Description.
 */
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockReportElementType : ReportElementType
    {
        /// <summary>
        /// Stays false unless the three-argument constructor sets it, and only this class or
        /// derived types can change it later.
        /// </summary>
        public override bool IsRestricted { get; protected set; }

        public MockReportElementType(MockReportElementTypeIdentity identity, string name) : base(identity, name)
        { }

        public MockReportElementType(MockReportElementTypeIdentity identity, string name, bool isRestricted)
            : this(identity, name)
        {
            IsRestricted = isRestricted;
        }

        /// <summary>
        /// Names the type after its entity type, so EntityType.Account gives "Account"; a null
        /// identity passes a null name to the base.
        /// </summary>
        public MockReportElementType(MockReportElementTypeIdentity identity)
            : base(identity, identity?.EntityType.ToString())
        {
        }

        public override IEnumerable<ReportElementLabelDefinition> SupportedLabels
        {
            get
            {
                // Builds a new two-element array on every read, with both labels tied to this
                // type's Id.
                return new[]
                {
                    new ReportElementLabelDefinition(BuiltInLabel.Name, 1, Id),
                    new ReportElementLabelDefinition(BuiltInLabel.Description, 1, Id)
                };
            }
        }

        public override string GetLabelDisplayName(int id)
        {
            switch (id)
            {
                case BuiltInLabel.Name:
                    return "Name";
                case BuiltInLabel.Description:
                    return "Description";
                default:
                    // Label ids other than the two built-in ones get an empty name rather than an
                    // exception.
                    return string.Empty;
            }
        }

        public override bool IsRequiredToExplore
        {
            get
            {
                // Casts Id directly rather than with as, so unlike the properties below, an Id of
                // another type raises InvalidCastException here.
                var entityType = ((MockReportElementTypeIdentity)base.Id).EntityType;

                switch (entityType)
                {
                    case EntityType.Account:
                    case EntityType.Level:
                    case EntityType.Calendar:
                    case EntityType.Scenario:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public override bool PreventMultiplePerCoordinate
        {
            get
            {
                var entityIdentity = this.Id as MockReportElementTypeIdentity;

                // A non-mock identity keeps the base rule; otherwise only Currency and Context
                // types are limited to one element per coordinate.
                if (entityIdentity == null) return base.PreventMultiplePerCoordinate;

                return entityIdentity.EntityType == EntityType.Currency || entityIdentity.EntityType == EntityType.Context;
            }
        }

        public override int SortOrder
        {
            get
            {
                var entityIdentity = this.Id as MockReportElementTypeIdentity;

                if (entityIdentity == null) return base.SortOrder;

                // Ranks run from Account (1) to Context (7); any other entity type uses the base
                // sort order.
                switch (entityIdentity.EntityType)
                {
                    case EntityType.Account:
                        return 1;
                    case EntityType.Level:
                        return 2;
                    case EntityType.Scenario:
                        return 3;
                    case EntityType.Currency:
                        return 4;
                    case EntityType.Dimension:
                        return 5;
                    case EntityType.Calendar:
                        return 6;
                    case EntityType.Context:
                        return 7;
                    default:
                        return base.SortOrder;
                }
            }
        }

        public override KnownElementType KnownElementType
        {
            get
            {
                // A non-mock identity maps to Unknown, which, like every entity type except
                // Calendar and Context, yields Regular.
                var entityType = (this.Id as MockReportElementTypeIdentity)?.EntityType ?? EntityType.Unknown;
                switch (entityType)
                {
                    case EntityType.Calendar:
                        return KnownElementType.Calendar;
                    case EntityType.Context:
                        return KnownElementType.Context;
                }

                return KnownElementType.Regular;
            }
        }

        public override string AnonymizedName
        {
            get
            {
                var entityType = (this.Id as MockReportElementTypeIdentity)?.EntityType ?? EntityType.Unknown;
                // Dimension types hide their own name behind the fixed text "Dimension"; all
                // others expose Name unchanged.
                return (entityType == EntityType.Dimension) ? "Dimension" : this.Name;
            }
        }
    }
}
