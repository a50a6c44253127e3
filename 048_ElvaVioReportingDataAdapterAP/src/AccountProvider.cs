/*
 * Builds the report element tree for accounts. It requests the accounts without attributes or
 * formulas, then walks each top-level account recursively through AddChildAccounts. Accounts
 * without a code, or without an id, become groups, and the other accounts become elements made by
 * the element factory. Accounts under a top-level hierarchy share elements through elementLookup,
 * keyed by account id, so an id that appears again reuses the element already built. The number of
 * top-level hierarchies seen during the call sets a flag on the returned root node.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Planning.DataAccess;
    using Client = ElvaVio.Planning.Client;

    /// <summary>
    /// Provider that retrieves and represents a report element tree for the Account element type.
    /// </summary>
    public class AccountProvider : PlanningElementProvider
    {
        /// <summary>
        /// Compared with the parsed account id in IsGeneralLedgerNode to recognise the default
        /// General Ledger node.
        /// </summary>
        private const int GeneralLedgerNodeId = 2147483645;

        /// <summary>
        /// This name and the next one are matched against the account name without regard to case.
        /// </summary>
        private const string GeneralLedgerNodeName = "GL";
        private const string GeneralLedgerAccountsNodeName = "GL Accounts";
        /// <summary>
        /// Identity given to the General Ledger group element in place of the account's own id;
        /// lookup entries still use the account id.
        /// </summary>
        private const string GeneralLedgerAccountNodeId = "GLAccounts.GroupId";

        /// <summary>
        /// Created on the first top-level hierarchy account and never cleared, so entries stay in
        /// place across later GetElementTree calls on the same provider.
        /// </summary>
        private Dictionary<string, IReportElement<EntityIdentity>> elementLookup;
        /// <summary>
        /// This count is reset at the start of each tree, so it covers only that call.
        /// </summary>
        private int topLevelHierarchyCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountProvider"/> class.
        /// </summary>
        /// <param name="provider">The provider to retrieve data from.</param>
        /// <param name="elementFactory">The element factory to use for creating elements.</param>
        /// <param name="sortOrder">The sort order for this provider.</param>
        public AccountProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder)
            : this(provider, elementFactory, Strings.AccountsGroupName, sortOrder)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountProvider"/> class.
        /// </summary>
        /// <param name="provider">The provider to retrieve data from.</param>
        /// <param name="elementFactory">The element factory to use for creating elements.</param>
        /// <param name="rootElementName">Localized name for the root report element group.</param>
        /// <param name="sortOrder">The sort order for this provider.</param>
        public AccountProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string rootElementName, int sortOrder)
            : base(provider, elementFactory, rootElementName, sortOrder)
        {
        }

        /// <inheritdoc/>
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            var request = new Client.AccountRequest
            {
                Include = new Client.AccountInclude
                {
                    IncludeAttributes = false,
                    IncludeFormulas = false
                }
            };
            // Attributes and formulas are excluded from the request because only the account
            // hierarchy is needed to build the tree.
            var response = await this.PlanningDataProvider.SubmitAsync(request, cancellationToken).ConfigureAwait(false);

            this.ProcessMessages(response);

            // A null response, null output or empty account list returns null rather than an empty
            // root node.
            if (response?.Output?.Accounts.IsNullOrEmpty() ?? true)
            {
                return null;
            }

            // Reset before the loop so the multiple-hierarchy flag reflects only this response.
            this.topLevelHierarchyCount = 0;
            var groupElement = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Account), this.RootElementName);
            var rootNode = new ReportElementNode(groupElement);
            foreach (var account in response.Output.Accounts)
            {
                // A time-phased account with no child accounts is skipped and adds no node at all.
                if (account.AccountType == Client.AccountType.TimePhased && account.Accounts.Count == 0)
                {
                    continue;
                }

                if (account.IsTopLevelHierarchy)
                {
                    // The lookup must exist before AddChildAccounts runs with reuseElements true,
                    // because the Add calls there read it without checking for null.
                    if (this.elementLookup == null)
                    {
                        this.elementLookup = new Dictionary<string, IReportElement<EntityIdentity>>();
                    }

                    this.topLevelHierarchyCount += 1;
                }

                // Only first-level accounts are tested for the General Ledger case, since the
                // recursion always passes false. Reuse is turned on only for top-level hierarchy
                // accounts and all of their descendants.
                this.AddChildAccounts(rootNode, account, IsGeneralLedgerNode(account), isFirstLevelNode: true, reuseElements: account.IsTopLevelHierarchy);
            }

            // For example, two top-level hierarchy accounts give a count of 2 and set the flag;
            // one or none leave it false.
            rootNode.HasMultipleTopLevelHierarchies = this.topLevelHierarchyCount > 1;
            return rootNode;
        }

        private static bool IsGeneralLedgerNode(Client.Account account)
        {
            // Default General Ledger node will have no account code.
            if (string.IsNullOrEmpty(account.Code))
            {
                // Only reached when the account has no code: it matches on the reserved id, or on
                // either General Ledger name.
                return account.Id.ParseAsInt().Equals(GeneralLedgerNodeId)
                    || account.Name.Equals(GeneralLedgerNodeName, StringComparison.OrdinalIgnoreCase)
                    || account.Name.Equals(GeneralLedgerAccountsNodeName, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        private void AddChildAccounts(ReportElementNode parentNode, Client.Account parentResponseAccount, bool isGeneralLedgerNode, bool isFirstLevelNode, bool reuseElements)
        {
            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            if (parentResponseAccount == null)
            {
                throw new ArgumentNullException("parentResponseAccount");
            }

            if (string.IsNullOrEmpty(parentResponseAccount.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "parentResponseAccount");
            }

            ReportElementNode newNode = null;
            IReportElement<EntityIdentity> element = null;

            // Builds a group from the account's own id, using an empty string when the id is null,
            // and its name.
            void AddAccountAsGroup(bool canAddToTheReport)
            {
                AddGroup(
                    id: parentResponseAccount.Id ?? string.Empty,
                    name: parentResponseAccount.Name,
                    canAddToTheReport: canAddToTheReport);
            }

            void AddGroup(string id, string name, bool canAddToTheReport)
            {
                // When an element already exists for this id, the lookup has stored it in the
                // shared local and it is appended again without creating a new one.
                if (ShouldCreateNewElement())
                {
                    element = new ReportElementGroup(new StringEntityIdentity(id), name)
                    {
                        CanAddToTheReport = canAddToTheReport,
                    };

                    // A group is registered only when the account has an id, because the lookup is
                    // keyed by that id.
                    if (reuseElements && parentResponseAccount.Id != null)
                    {
                        this.elementLookup.Add(parentResponseAccount.Id, element);
                    }
                }

                newNode = AppendChild(parentNode, element);
            }

            void AddAccount()
            {
                if (ShouldCreateNewElement())
                {
                    element = this.ElementFactory.CreateAccount(parentResponseAccount);

                    if (reuseElements)
                    {
                        // This branch runs only for accounts with a non-empty id, so the key is
                        // never null here.
                        this.elementLookup.Add(parentResponseAccount.Id, element);
                    }
                }

                newNode = AppendChild(parentNode, element);
            }

            bool ShouldCreateNewElement()
            {
                // The order of the tests matters: when reuse is off or the id is null, the lookup
                // is never read, and it may not exist yet. A successful TryGetValue also fills the
                // element that AddGroup and AddAccount then append.
                return !reuseElements || parentResponseAccount.Id == null || !this.elementLookup.TryGetValue(parentResponseAccount.Id, out element);
            }

            // The branches are tried in order: the General Ledger node first, then a missing code,
            // then a missing id, and only then an account element.
            if (isGeneralLedgerNode)
            {
                AddGroup(GeneralLedgerAccountNodeId, Strings.GLAccountsGroupName, canAddToTheReport: true);
            }
            else if (string.IsNullOrEmpty(parentResponseAccount.Code))
            {
                // A codeless account can be added to the report only below the first level and
                // only when it has children. For example, a codeless second-level account with 3
                // children can be added, while the same account at the first level cannot.
                bool canAddToTheReport = !isFirstLevelNode && parentResponseAccount.Accounts != null && parentResponseAccount.Accounts.Count > 0;
                AddAccountAsGroup(canAddToTheReport);
            }
            else if (string.IsNullOrEmpty(parentResponseAccount.Id))
            {
                // This scenario is an account that selected a parent account with no permission. So, we add just as an empty group to display unselectable.
                AddAccountAsGroup(canAddToTheReport: false);
            }
            else
            {
                AddAccount();
            }

            // Each child is appended under the node just made, with the General Ledger and
            // first-level flags cleared and the same reuse setting.
            foreach (var responseAccount in parentResponseAccount.Accounts)
            {
                this.AddChildAccounts(newNode, responseAccount, isGeneralLedgerNode: false, isFirstLevelNode: false, reuseElements: reuseElements);
            }
        }
    }
}
