namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using System;

    using ElvaVio.Connection;

    /// <summary>
    /// A provider for currencies.
    /// </summary>
    public class CurrencyProvider : ReportElementProvider
    {
        /// <summary>
        /// Currency elements use type identity 7 and share one element type.
        /// </summary>
        private static readonly MockReportElementTypeIdentity typeIdentity =
            new MockReportElementTypeIdentity(EntityType.Currency, 7);

        private static readonly MockReportElementType type =
            new MockReportElementType(typeIdentity, "Currency");

        /// <summary>
        /// Gets the display sort order for this provider.
        /// </summary>
        public override int SortOrder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrencyProvider"/> class.
        /// </summary>
        /// <param name="credential">API access credential.</param>
        /// <param name="connectionInfo">Server connection information.</param>
        /// <param name="sortOrder">Display sort order for this provider.</param>
        public CurrencyProvider(ICredential credential, ConnectionInfo connectionInfo, int sortOrder)
            : base(credential, connectionInfo)
        {
            // The base constructor is called before these null checks, so it receives the
            // arguments unchecked.
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            this.SortOrder = sortOrder;
        }

        /// <summary>
        /// Gets the element tree for the dimension.
        /// </summary>
        /// <param name="dataInstance">Instance.</param>
        /// <returns>Element tree.</returns>
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            // The tree is fixed and ignores dataInstance. Four currencies with identities 1 to 4
            // sit as siblings under the type group.
            var typeNode = new ReportElementNode(new ReportElementTypeGroup(typeIdentity, "Currency"));

            typeNode
                .AppendChild(new Currency(new MockReportElementIdentity(1, type), "USD"))
                .AppendSibling(new Currency(new MockReportElementIdentity(2, type), "INR"))
                .AppendSibling(new Currency(new MockReportElementIdentity(3, type), "CAD"))
                .AppendSibling(new Currency(new MockReportElementIdentity(4, type), "EUR"));

            return typeNode;
        }
    }
}
