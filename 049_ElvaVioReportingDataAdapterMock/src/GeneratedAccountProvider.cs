/*
 * Produces a random account hierarchy from GeneratedDataAdapterSettings, whose DataGenerator
 * supplies the names and child counts. GetElementTree creates AccountRootLevelCount root accounts
 * under one type group. AddChildren then grows each root recursively up to MaxChildLevels,
 * threading one shared counter by ref so that every account gets a distinct sequential identifier.
 */
namespace ElvaVio.Reporting.DataAdapter.Mock
{
    using System;

    using ElvaVio.Connection;

    /// <summary>
    /// A randomly-generated account provider.
    /// </summary>
    public class GeneratedAccountProvider : ReportElementProvider
    {
        /// <summary>
        /// This must stay declared before accountType: static initializers run in textual order,
        /// and accountType reads it. A new Guid is generated each time the type is loaded.
        /// </summary>
        private static RequiredElementTypeSetInfo requiredTypeInfo = new RequiredElementTypeSetInfo(Guid.NewGuid(), "This type is required");

        private static readonly GeneratedMockReportElementType accountType =
            new GeneratedMockReportElementType(
                new MockReportElementTypeIdentity(EntityType.Account, 1), "Account", requiredTypeInfo);

        private readonly GeneratedDataAdapterSettings settings;

        /// <summary>
        /// Gets the display sort order for this provider.
        /// </summary>
        public override int SortOrder
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the identity for created element groups.
        /// </summary>
        public static EntityIdentity AccountGroupIdentity
        {
            get { return accountType.Id; }
        }

        /// <summary>
        /// Gets the type for created accounts.
        /// </summary>
        public static ReportElementType AccountElementType
        {
            get { return accountType; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedAccountProvider"/> class.
        /// </summary>
        /// <param name="credential">API access credential.</param>
        /// <param name="connectionInfo">Server connection information.</param>
        /// <param name="settings">Generation settings.</param>
        public GeneratedAccountProvider(ICredential credential, ConnectionInfo connectionInfo, GeneratedDataAdapterSettings settings)
            : base(credential, connectionInfo)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            this.settings = settings;
        }

        /// <summary>
        /// Gets the element tree for the dimension.
        /// </summary>
        /// <param name="dataInstance">Instance.</param>
        /// <returns>Element tree.</returns>
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            var groupRoot = new ReportElementNode(new ReportElementTypeGroup(accountType.Id, "Accounts"));
            var dataGenerator = this.settings.DataGenerator;

            var identifier = 0;

            // Each root consumes the next identifier and then passes the counter to AddChildren,
            // which advances it past every descendant.
            for (var rootCount = 0; rootCount < this.settings.AccountRootLevelCount; ++rootCount)
            {
                var account = new Account(
                    new MockReportElementIdentity(identifier++, accountType),
                    dataGenerator.NextString(this.settings.AccountLength));

                var node = groupRoot.AppendChild(account);

                AddChildren(node, this.settings, 0, ref identifier);
            }

            return groupRoot;
        }

        private static void AddChildren(ReportElementNode node, GeneratedDataAdapterSettings settings, int depth, ref int id)
        {
            // Roots enter with depth 0, so their children sit at depth 1. With MaxChildLevels 2
            // there are at most two levels below each root, and with 0 there are none.
            if (++depth <= settings.MaxChildLevels)
            {
                var identifier = id;
                // The upper argument is MaxChildren + 1, so that MaxChildren itself can be drawn
                // when the generator's upper bound is exclusive. A draw of 0 makes this node a
                // leaf.
                var childrenCount = settings.DataGenerator.Next(0, settings.MaxChildren + 1);

                for (var childCount = 0; childCount < childrenCount; ++childCount)
                {
                    var account = new Account(
                        new MockReportElementIdentity(identifier++, accountType),
                        settings.DataGenerator.NextString(settings.AccountLength));

                    var childNode = node.AppendChild(account);

                    // Numbering is depth-first. If root 0 gets children, the first child takes 1,
                    // its subtree takes 2, 3 and so on, and the next sibling continues from there.
                    AddChildren(childNode, settings, depth, ref identifier);
                }

                // Writes the advanced counter back to the caller so that later siblings and roots
                // never reuse an identifier.
                id = identifier;
            }
        }
    }
}
