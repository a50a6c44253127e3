/*
 * Defines the six built-in element types of the financial adapter and which entity types it
 * supports. Account, time and level types each carry a required-set info with its own message.
 * Currency and context types share properties that allow one element per coordinate. Account,
 * dimension and level attribute entities are reported as unsupported, and every other entity type
 * as supported.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	class FinancialElementTypeFactory : PlanningElementTypeFactory
	{
		private const int AdapterId = 3;

		/// <summary>
		/// Each Guid is generated once when the class is first used, so these identities are not
		/// stable between processes.
		/// </summary>
		private static readonly RequiredElementTypeSetInfo accountTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.FinancialRequiredTypeAccountMustBeDefined);
		private static readonly RequiredElementTypeSetInfo timeTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.RequiredTypeTimeMustBeDefined);
		private static readonly RequiredElementTypeSetInfo levelTypeSetInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), Strings.FinancialRequiredTypeCompanyMustBeDefined);
		/// <summary>
		/// One properties object is shared by the currency and context types.
		/// </summary>
		private static readonly ReportElementTypeProperties onePerCoordinateProperties = new ReportElementTypeProperties { PreventMultiplePerCoordinate = true };

		/// <summary>
		/// Each read returns a new array holding the same six type objects, in this order.
		/// </summary>
		public override IEnumerable<PlanningElementType> BuiltInTypes
		{
			get
			{
				return new[]
				{
					AccountElementType,
					TimeElementType,
					LevelElementType,
					VersionElementType,
					CurrencyElementType,
					ContextElementType,
				};
			}
		}

		public override int GetAdapterId()
		{
			return AdapterId;
		}

		/// <summary>
		/// For example, EntityType.LevelAttribute gives false and EntityType.Currency gives true.
		/// </summary>
		protected override bool IsEntitySupported(EntityType entityType)
		{
			if (entityType == EntityType.AccountAttribute ||
				entityType == EntityType.DimensionAttribute ||
				entityType == EntityType.LevelAttribute)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The static set infos and properties are initialized before any instance exists, so these
		/// initializers always see them set.
		/// </summary>
		public override PlanningElementType AccountElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Account), Strings.AccountEntityTypeName, accountTypeSetInfo, AdapterId);
		public override PlanningElementType LevelElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Level), Strings.FinancialLevelEntityTypeName, levelTypeSetInfo, AdapterId);
		public override PlanningElementType CurrencyElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Currency), Strings.CurrencyEntityTypeName, AdapterId, onePerCoordinateProperties);
		public override PlanningElementType TimeElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Time), Strings.TimeEntityTypeName, timeTypeSetInfo, AdapterId);
		public override PlanningElementType VersionElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Version), Strings.VersionEntityTypeName, AdapterId);
		public override PlanningElementType ContextElementType { get; } = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Context), Strings.ContextEntityTypeName, AdapterId, onePerCoordinateProperties);
	}
}
