/*
 * Aggregates report elements for planning data by building a fixed set of element providers over
 * one IPlanningDataProvider and one element factory. The providers for accounts, time, levels,
 * versions, currencies, attributes and dimensions are created lazily on first access to
 * ElementProviders and then reused. The elements version comes from the data provider only when it
 * is a versioned provider with a current version. A separate path filters level and currency trees
 * into a PlanningHierarchyResult that carries the default currency code.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;

    using Connection;

    using Planning.DataAccess;

    
    public class PlanningElementAggregator : ReportElementAggregator
    {
        private readonly IPlanningDataProvider provider;
        private readonly string defaultCurrencyCode;
        private readonly Lazy<IEnumerable<PlanningElementProvider>> elementProviders;
        private readonly IPlanningElementFactory elementFactory;
        private readonly bool isAlternateTimeHierarchySupported;
        private readonly Lazy<Identity> elementsVersion;

        protected override Identity ElementsVersion => this.elementsVersion.Value;

        /// <summary>
        /// The base receives no credential or connection info. Provider and factory are required,
        /// while defaultCurrencyCode may be null and is passed on unchecked to the currency
        /// provider and the hierarchy result.
        /// </summary>
        public PlanningElementAggregator(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string defaultCurrencyCode)
            : base((ICredential)null, (ConnectionInfo)null)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this.elementFactory = elementFactory ?? throw new ArgumentNullException(nameof(elementFactory));
            this.defaultCurrencyCode = defaultCurrencyCode;

            // Created without thread safety, so concurrent first access is not guarded. The
            // factory runs only on first access, after the four-argument constructor has set
            // isAlternateTimeHierarchySupported, so the calendar provider sees that value.
            this.elementProviders = new Lazy<IEnumerable<PlanningElementProvider>>(() => this.GetElementProvidersInternal(), false);
            this.elementsVersion = new Lazy<Identity>(() => this.GetElementsVersion());
        }

        public PlanningElementAggregator(
            IPlanningDataProvider provider,
            IPlanningElementFactory elementFactory,
            string defaultCurrencyCode,
            bool isAlternateTimeHierarchySupported) 
            : this(provider, elementFactory, defaultCurrencyCode)
        {
            this.isAlternateTimeHierarchySupported = isAlternateTimeHierarchySupported;
        }

        protected sealed override IEnumerable<ReportElementProvider> ElementProviders => this.elementProviders.Value;

        public IHierarchyResult GetOrganizationHierarchy(ReportElementNode levelTree, ReportElementNode currencyTree)
        {
            if (levelTree == null)
            {
                throw new ArgumentNullException("levelTree");
            }

            if (currencyTree == null)
            {
                throw new ArgumentNullException("currencyTree");
            }

            // Descendants that are not LevelElement (or CurrencyElement below) are dropped. Both
            // queries are deferred and run only when they are enumerated.
            IEnumerable<LevelElement> levels =
                levelTree.Descendants.Select(d => d.Value as LevelElement).Where(l => l != null);

            IEnumerable<CurrencyElement> currencies =
                currencyTree.Descendants.Select(d => d.Value as CurrencyElement).Where(l => l != null);

            return this.GetOrganizationHierarchy(levels, currencies);
        }

        protected virtual IHierarchyResult GetOrganizationHierarchy(IEnumerable<LevelElement> levels, IEnumerable<CurrencyElement> currencies)
        {
            // A new currency element type is built on each call and used as the source of the
            // default currency.
            var defaultCurrencySource = new PlanningElementType(new PlanningElementTypeIdentity(EntityType.Currency), Strings.PlanningDefaultCurrencySourceName, 2);
            return new PlanningHierarchyResult( 
                levels, 
                currencies, 
                defaultCurrencyCode, 
                Strings.PlanningHierarchyCurrencyDescription,
                Strings.PlanningDefaultCurrencyDescription,
                PlanningElementType.LevelElementType,
                defaultCurrencySource);
        }

        protected virtual IEnumerable<PlanningElementProvider> GetElementProvidersInternal()
        {
            // Each provider gets a distinct number from 1 to 7 in the order listed. The calendar
            // provider also includes context and beginning balance elements.
            var accountElementProvider = new AccountProvider(this.provider, this.elementFactory, 1);
            var timeElementProvider = new CalendarProvider(this.provider, this.elementFactory, 2, includeContextTimeElements: true, includeBeginningBalanceContexts: true, isAlternateTimeHierarchySupported: this.isAlternateTimeHierarchySupported);
            var levelElementProvider = new LevelProvider(this.provider, this.elementFactory, 3);
            var versionElementProvider = new VersionProvider(this.provider, this.elementFactory, 4);
            var currencyElementProvider = new CurrencyProvider(this.provider, this.elementFactory, 5, this.defaultCurrencyCode);
            var attributeElementProvider = new AttributeProvider(this.provider, this.elementFactory, 6);
            var dimElementProvider = new DimensionProvider(this.provider, this.elementFactory, 7, PlanningAdapter.PlanningAdapterId);
            
            return new PlanningElementProvider[] { accountElementProvider, timeElementProvider, levelElementProvider, versionElementProvider, currencyElementProvider, attributeElementProvider, dimElementProvider };
        }

        private ElementsVersionIdentity GetElementsVersion()
        {
            // PlanningDataProviderFactory builds the versioned provider only when one is requested
            // and the XML data source is disabled. Any other provider yields null here.
            var provider = this.provider as PlanningVersionedDataProvider;
            return provider?.MostCurrentVersion != null
                ? new ElementsVersionIdentity(provider.MostCurrentVersion)
                : null;
        }
    }
}
