namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a planning hierarchy result.
    /// </summary>
    public class PlanningHierarchyResult : IHierarchyResult
    {
        /// <summary>
        /// Only levels whose currency code is found in the currency list get an entry here, so a
        /// level with an unknown code counts as unknown.
        /// </summary>
        private readonly Dictionary<IOrganizationHierarchyIdentity, CurrencyElement> levelIdentityToCurrencyElementMap;

        /// <summary>
        /// Gets the default currency.
        /// </summary>
        /// <value>The default currency.</value>
        public ReportElement DefaultCurrency { get; private set; }

        /// <summary>
        /// This is set once in the constructor and must not be null or empty.
        /// </summary>
        public string DefaultCurrencyDescription { get; }

        public string HierarchyElementCurrencyDescription { get; }

        public ReportElementType HierarchyType { get; private set; }

        /// <summary>Gets the default currency type.</summary>
        /// <value>The default currency type.</value>
        public ReportElementType DefaultCurrencyType { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="ElvaVio.Reporting.DataAdapter.AP.PlanningHierarchyResult" /> class.</summary>
        /// <param name="levels">Collection of levels in planning organization hierarchy.</param>
        /// <param name="currencies">Collection of currencies</param>
        /// <param name="defaultCurrencyCode">The default currency code.</param>
        /// <param name="hierarchyCurrencyDescription">The hierarchy currency's localized singular name.</param>
        /// <param name="defaultCurrencyDescription">The default currency's localized singular name.</param>
        /// <param name="hierarchyType">The hierarchy type.</param>
        /// <param name="defaultCurrencyType">The default currency type.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="levels" />, <paramref name="defaultCurrencyType" />, <paramref name="hierarchyType" />or <paramref name="currencies" /> are null.
        /// Occurs if <paramref name="defaultCurrencyCode" />, <paramref name="hierarchyCurrencyDescription"/>, or <paramref name="defaultCurrencyDescription"/> are null or whitespace.</exception>
        public PlanningHierarchyResult(
            IEnumerable<LevelElement> levels,
            IEnumerable<CurrencyElement> currencies,
            string defaultCurrencyCode,
            string hierarchyCurrencyDescription,
            string defaultCurrencyDescription,
            ReportElementType hierarchyType,
            ReportElementType defaultCurrencyType)
        {
            Throw.IfNull(levels, nameof(levels));
            Throw.IfNull(currencies, nameof(currencies));
            // The code is only checked for presence; it is not required to match any currency.
            Throw.IfNullOrEmpty(defaultCurrencyCode, nameof(defaultCurrencyCode));

            this.DefaultCurrencyDescription = Throw.IfNullOrEmpty(defaultCurrencyDescription, nameof(defaultCurrencyDescription));
            this.HierarchyElementCurrencyDescription = Throw.IfNullOrEmpty(hierarchyCurrencyDescription, nameof(hierarchyCurrencyDescription));
            this.HierarchyType = Throw.IfNull(hierarchyType, nameof(hierarchyType));
            this.DefaultCurrencyType = Throw.IfNull(defaultCurrencyType, nameof(defaultCurrencyType));

            Dictionary<string, CurrencyElement> currencyMap = GetCurrencyMap(currencies);

            // If the default code matches no currency, DefaultCurrency stays null rather than
            // throwing.
            if (currencyMap.TryGetValue(defaultCurrencyCode, out CurrencyElement defaultCurrency))
            {
                this.DefaultCurrency = defaultCurrency;
            }

            this.levelIdentityToCurrencyElementMap = new Dictionary<IOrganizationHierarchyIdentity, CurrencyElement>();
            foreach (LevelElement levelElement in levels)
            {
                // If a level id does not implement IOrganizationHierarchyIdentity, this cast gives
                // null.
                var organizationHierarchyIdentity = levelElement.Id as IOrganizationHierarchyIdentity;

                if (currencyMap.TryGetValue(levelElement.CurrencyCode, out CurrencyElement currency))
                {
                    // The indexer is used, so if two levels share an identity, the later one wins.
                    this.levelIdentityToCurrencyElementMap[organizationHierarchyIdentity] = currency;
                }
            }
        }

        /// <summary>
        /// Gets the currency for the given organization hierarchy identity, or <c>null</c> if the identity is not found.
        /// </summary>
        /// <param name="organizationHierarchyIdentity">The organization hierarchy identity (level or node).</param>
        /// <returns>The currency for the given <paramref name="organizationHierarchyIdentity"/>,
        /// or <c>null</c>, if the <paramref name="organizationHierarchyIdentity"/>
        /// is not in the hierarchy.</returns>
        public ReportElement GetCurrency(IOrganizationHierarchyIdentity organizationHierarchyIdentity)
        {
            // An unknown identity leaves currency at its default of null, so the method returns
            // null instead of throwing.
            this.levelIdentityToCurrencyElementMap.TryGetValue(organizationHierarchyIdentity, out CurrencyElement currency);
            return currency;
        }

        /// <summary>
        /// Returns whether the identity is a known hierarchy element.
        /// </summary>
        /// <param name="identity">Element identity.</param>
        /// <returns>True if the identity is a known hierarchy element.</returns>
        public bool IsKnownHierarchyElement(IOrganizationHierarchyIdentity identity)
        {
            // This is true only for levels whose currency resolved, not for every level that was
            // passed in.
            return this.levelIdentityToCurrencyElementMap.ContainsKey(identity);
        }

        /// <summary>
        /// Generate a currency map using <paramref name="currencies"/>.
        /// </summary>
        /// <param name="currencies">Sequence of currencies that constitute the map.</param>
        /// <returns>A dictionary that maps currency code to currency element.</returns>
        private static Dictionary<string, CurrencyElement> GetCurrencyMap(IEnumerable<CurrencyElement> currencies)
        {
            var map = new Dictionary<string, CurrencyElement>();
            foreach (CurrencyElement currency in currencies)
            {
                // Add throws on a duplicate currency code, so the currency list must not repeat a
                // code.
                map.Add(currency.CurrencyCode, currency);
            }

            return map;
        }
    }
}
