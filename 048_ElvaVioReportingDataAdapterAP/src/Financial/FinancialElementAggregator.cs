/*
 * Tells the base aggregator which element providers and organisation hierarchy a financial model
 * uses. The constructors keep their own copies of the arguments also passed to the base, so the
 * overrides can give them to each provider. Providers are returned in a fixed sort order, and the
 * hierarchy pairs the levels and currencies with element types tagged with the financial adapter
 * id.
 */
using System.Collections.Generic;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.DataAdapter.AP;

namespace ElvaVio.Reporting.DataAdapter.AP.Financial
{
	public class FinancialElementAggregator : PlanningElementAggregator
	{
		private readonly IPlanningDataProvider provider;
		private readonly IPlanningElementFactory elementFactory;
		private readonly string defaultCurrencyCode;
		/// <summary>
		/// Set only by the four-argument constructor; the three-argument one leaves it false.
		/// </summary>
		private readonly bool isAlternateTimeHierarchySupported;

		public FinancialElementAggregator(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string defaultCurrencyCode)
			: base(provider, elementFactory, defaultCurrencyCode)
		{
			this.provider = provider;
			this.elementFactory = elementFactory;
			this.defaultCurrencyCode = defaultCurrencyCode;
		}

		public FinancialElementAggregator(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string defaultCurrencyCode, bool isAlternateTimeHierarchySupported)
			: this(provider, elementFactory, defaultCurrencyCode)
		{
			this.isAlternateTimeHierarchySupported = isAlternateTimeHierarchySupported;
		}

		protected override IHierarchyResult GetOrganizationHierarchy(IEnumerable<LevelElement> levels, IEnumerable<CurrencyElement> currencies)
		{
			// The hierarchy-currency element type uses the Level entity identity, and the
			// default-currency type uses the Currency identity. Both are tagged with
			// FinancialAdapter.FinancialAdapterId.
			var currencyElementType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Level), Strings.FinancialHierarchyCurrencySourceName, FinancialAdapter.FinancialAdapterId);
			var defaultCurrencyElementType = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Currency), Strings.FinancialDefaultCurrencySourceName, FinancialAdapter.FinancialAdapterId);

			return new PlanningHierarchyResult(levels, currencies, defaultCurrencyCode, Strings.FinancialHierarchyCurrencyDescription, Strings.FinancialDefaultCurrencyDescription, currencyElementType, defaultCurrencyElementType);
		}

		protected override IEnumerable<PlanningElementProvider> GetElementProvidersInternal()
		{
			// Sort orders 1 to 6 set the group order: accounts, calendar time, levels, versions,
			// currencies, dimensions. A new provider must get its own number to take a place in
			// that order.
			var providers = new PlanningElementProvider[]
			{
				new AccountProvider(provider, elementFactory, Strings.FinancialAccountsGroupName, 1),
				//Financial built in time hierarchies (calendar) should be added with sortOrder 2. 
				new CalendarProvider(provider, elementFactory, 2, true, false, isAlternateTimeHierarchySupported),
				new LevelProvider(provider, elementFactory, Strings.FinancialLevelsGroupName, 3),
				new VersionProvider(provider, elementFactory, 4),
				new CurrencyProvider(provider, elementFactory, 5, defaultCurrencyCode),
				new DimensionProvider(provider, elementFactory, Strings.FinancialDimensionsGroupName , 6, 3)
			};

			// A new array of new providers is built on each call.
			return providers;
		}
	}
}
