namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;

    /// <summary>
    /// Creates report elements from planning client objects using types supplied by the type
    /// factory.
    /// </summary>
    public class PlanningElementFactory : IPlanningElementFactory
    {
        public IPlanningElementTypeFactory TypeFactory { get; }

        public PlanningElementFactory(IPlanningElementTypeFactory elementTypeFactory)
        {
            this.TypeFactory = elementTypeFactory ?? throw new ArgumentNullException(nameof(elementTypeFactory));
        }

        /// <summary>
        /// Creates an account element.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns>The <see cref="AccountElement"/></returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public AccountElement CreateAccount(ElvaVio.Planning.Client.Account account)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            return new AccountElement(account, this.TypeFactory.AccountElementType);
        }

        /// <summary>
        /// Creates a level element.
        /// </summary>
        /// <param name="currency">The currency.</param>
        /// <returns>The <see cref="CurrencyElement"/></returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public CurrencyElement CreateCurrency(ElvaVio.Planning.Client.Currency currency)
        {
            if (currency == null)
            {
                throw new ArgumentNullException(nameof(currency));
            }

            return new CurrencyElement(currency, this.TypeFactory.CurrencyElementType);
        }

        /// <summary>
        /// Creates a level element.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The <see cref="LevelElement"/></returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public LevelElement CreateLevel(ElvaVio.Planning.Client.Level level)
        {
            if (level == null)
            {
                throw new ArgumentNullException(nameof(level));
            }

            return new LevelElement(level, this.TypeFactory.LevelElementType);
        }

        /// <summary>
        /// Creates a level element.
        /// </summary>
        /// <param name="elementId">The element id.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="elementDisplayName">Display name of the element.</param>
        /// <param name="elementCode">The element code.</param>
        /// <param name="currencyCode">The currency code.</param>
        /// <param name="isUncategorized">if set to <c>true</c> [is uncategorized].</param>
        /// <returns>
        /// The <see cref="LevelElement" />
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public LevelElement CreateLevel(string elementId, string elementName, string elementDisplayName, string elementCode, string currencyCode, bool isUncategorized)
        {
            // Id, display name and code are not validated; only name and currency code are
            // required.
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));
            }

            if (string.IsNullOrEmpty(currencyCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(currencyCode));
            }

            return new LevelElement(elementId, elementName, elementDisplayName, elementCode, currencyCode, isUncategorized, this.TypeFactory.LevelElementType);
        }

        /// <summary>
        /// Creates a level element.
        /// </summary>
        /// <param name="elementId">The element id.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="elementDisplayName">Display name of the element.</param>
        /// <param name="elementCode">The element code.</param>
        /// <param name="currencyCode">The currency code.</param>
        /// <param name="rollupMode">The roll up mode.</param>
        /// <returns>
        /// The <see cref="LevelElement" />
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public LevelElement CreateLevel(string elementId, string elementName, string elementDisplayName, string elementCode, string currencyCode, ReportElementRollupMode rollupMode)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));
            }

            if (string.IsNullOrEmpty(currencyCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(currencyCode));
            }

            return new LevelElement(elementId, elementName, elementDisplayName, elementCode, currencyCode, rollupMode, this.TypeFactory.LevelElementType);
        }

        /// <summary>
        /// Creates a version element.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>The <see cref="VersionElement"/></returns>
        /// <exception cref="System.ArgumentNullException">If any parameters are null.</exception>
        public VersionElement CreateVersion(ElvaVio.Planning.Client.Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            return new VersionElement(version, this.TypeFactory.VersionElementType);
        }

        /// <summary>
        /// Creates the time element.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="legacyTimeId">The legacy time ID.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="durationType">Type of the duration.</param>
        /// <returns>The time element.</returns>
        public PlanningCalendarElement CreateCalendarElement(string id, string legacyTimeId, string name,
            string description, DateTime startDate, DateTime endDate,
            CalendarDurationType durationType, PlanningTimeHierarchyIdentity timeHierarchyIdentity)
        {
            // LegacyId is set here but not written by ToXml.
            var timeId = new PlanningCalendarElementIdentity(id, legacyTimeId, TypeFactory.TimeElementType);

            // A null hierarchy identity gives an element on the default time hierarchy.
            return timeHierarchyIdentity == null
                ? new PlanningCalendarElement(timeId, name, description, startDate, endDate, durationType)
                : new PlanningCalendarElement(timeId, timeHierarchyIdentity, name, description, startDate, endDate, durationType);
        }

        /// <summary>
        /// Name is also used as the description; the element type comes from the type factory, not
        /// the default context type.
        /// </summary>
        public PlanningElement CreateContextElement(string id, string name, string relatedDurationTypeId, bool isBeginningBalance)
        {
            return new PlanningElement(new PlanningContextElementIdentity(id, relatedDurationTypeId, isBeginningBalance, TypeFactory.ContextElementType), name, name);
        }
    }
}
