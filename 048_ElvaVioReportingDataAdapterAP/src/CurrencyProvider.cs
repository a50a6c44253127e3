/*
 * Builds the currency branch of the report element tree. It requests all currencies from the
 * planning data provider and processes the response messages. It then returns a root group node
 * with one child per currency, placing the default currency first.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class CurrencyProvider : PlanningElementProvider
    {
        private readonly string defaultCurrencyCode;

        public CurrencyProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, string defaultCurrencyCode)
            : this(provider, elementFactory, int.MaxValue, defaultCurrencyCode)
        {
            this.defaultCurrencyCode = defaultCurrencyCode;
        }
        
        public CurrencyProvider(IPlanningDataProvider provider, IPlanningElementFactory elementFactory, int sortOrder, string defaultCurrencyCode) :
            base(provider, elementFactory, Strings.CurrencyGroupName, sortOrder)
        {
            this.defaultCurrencyCode = defaultCurrencyCode;
        }

        public async override Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            var currencyRequest = new CurrencyRequest();
            CurrencyResponse currencyResponse = await PlanningDataProvider.SubmitAsync(currencyRequest, cancellationToken).ConfigureAwait(false);

            ProcessMessages(currencyResponse);

            // A null response, null Output, or a null or empty currency list all make this
            // comparison true, so the method returns no tree instead of an empty group.
            if (currencyResponse?.Output?.Currencies.IsNullOrEmpty() != false)
            {
                return null;
            }

            var currencyGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Currency), RootElementName);
            var root = new ReportElementNode(currencyGroup);
            // When there is a single currency, the group is flagged NotForDisplay; two or more
            // currencies leave it displayable.
            if (currencyResponse.Output.Currencies.Count == 1)
            {
                currencyGroup.NotForDisplay = true;
            }

            // Sorting on the boolean in descending order puts the default code first, and the rest
            // follow by code. For example, default "USD" with EUR, GBP and USD yields USD, EUR,
            // GBP.
            foreach (Currency c in currencyResponse.Output.Currencies.OrderByDescending(c => c.Code == this.defaultCurrencyCode).ThenBy(c => c.Code))
            {
                AppendChild(root, ElementFactory.CreateCurrency(c));
            }

            return root;
        }
    }
}
