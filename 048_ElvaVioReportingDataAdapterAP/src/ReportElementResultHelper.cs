/*
 * Fetches report elements and calendar structure from a planning data provider. GetElements blocks
 * on GetElementsAsync. GetElementsAsync runs the nested action through
 * PlanningDataProviderActionExecutor, and that action only calls the aggregator. Some provider
 * failures are turned into data-source, authentication or authorization exceptions after the
 * provider cache is cleared. The returned element trees are then scanned for the account and level
 * trees, and these feed the organization hierarchy. GetCalendarResultAsync builds a calendar tree
 * and groups its calendar elements by calendar id into a CalendarResult.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.DataAccess;

    /// <summary>
    /// Helper methods for the ReportElementResult
    /// </summary>
    internal static class ReportElementResultHelper
    {
        /// <summary>
        /// Gets the element result.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="planningDataProvider">The planning data provider.</param>
        /// <param name="aggregator">The aggregator.</param>
        /// <param name="elementTypeFactory">The element type factory.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public static ReportElementResult GetElements(
            DataInstance dataInstance,
            IPlanningDataProvider planningDataProvider,
            PlanningElementAggregator aggregator,
            IPlanningElementTypeFactory elementTypeFactory,
            CancellationToken cancellationToken)
        {
            // Blocks the calling thread until the async work finishes. The forbidden-user message
            // is null, so a forbidden response reports the web exception's own message.
            return GetElementsAsync(dataInstance, planningDataProvider, aggregator, elementTypeFactory, null, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// forbiddenUserErrorMessage replaces the web exception text only when the server answers
        /// forbidden; null keeps that text. Returns null when the action yields no result.
        /// </summary>
        public static async Task<ReportElementResult> GetElementsAsync(
            DataInstance dataInstance,
            IPlanningDataProvider planningDataProvider,
            PlanningElementAggregator aggregator,
            IPlanningElementTypeFactory elementTypeFactory,
            string forbiddenUserErrorMessage,
            CancellationToken cancellationToken)
        {
            // All four arguments are checked before any request reaches the provider.
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            if (planningDataProvider == null)
            {
                throw new ArgumentNullException(nameof(planningDataProvider));
            }

            if (aggregator == null)
            {
                throw new ArgumentNullException(nameof(aggregator));
            }

            if (elementTypeFactory == null)
            {
                throw new ArgumentNullException(nameof(elementTypeFactory));
            }

            ReportElementResult result = null;

            try
            {
                // The executor runs the action against the provider. The action only forwards the
                // data instance and token to the aggregator's GetElementsAsync.
                var executor = new PlanningDataProviderActionExecutor<ReportElementResult>(
                    planningDataProvider,
                    new GetReportElementResultAction(dataInstance, aggregator)
                    );
                    result = await executor.PerformActionAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (PlanningDataSourceException)
            {
                // Each catch clause clears the provider cache before throwing. This one rethrows
                // the original exception unchanged, keeping its stack trace.
                planningDataProvider.ClearCache();
                throw;
            }
            catch (PlanningClientException e)
            {
                Logger.LogException(e);
                planningDataProvider.ClearCache();
                // Only a client error whose MessageKey is "show-message" passes its own text on.
                // Any other key gets the generic unexpected-error text, and the original stays as
                // the inner exception.
                string errorMessage = e.MessageKey == "show-message"
                    ? e.Message
                    : Strings.UnexpectedExceptionMessage;
                throw new PlanningDataSourceException(errorMessage, e);
            }
            catch (ConnectionException e)
            {
                planningDataProvider.ClearCache();
                // The HTTP status is examined only when the inner cause is a WebException. An
                // unauthorised status becomes AuthenticationException and a forbidden status
                // becomes AuthorizationException. Other statuses and other causes fall through to
                // a generic PlanningDataSourceException.
                var planningWebException = e.InnerException as System.Net.WebException;
                if (planningWebException != null)
                {
                    if (planningWebException.IsHttpUnauthorised())
                    {
                        throw new AuthenticationException(planningWebException.Message, planningWebException);
                    }

                    if (planningWebException.IsHttpForbidden())
                    {
                        throw new AuthorizationException(forbiddenUserErrorMessage ?? planningWebException.Message, planningWebException);
                    }
                }

                throw new PlanningDataSourceException(Strings.UnexpectedExceptionMessage, e);
            }

            // A null result from the action is passed straight up, with no hierarchy work.
            if (result == null)
            {
                return null;
            }

            // Find the account and level element trees from the result
            ReportElementNode accountTree = null;
            ReportElementNode levelTree = null;
            // Null trees are skipped, and each remaining tree is classified by the type of its
            // first descendant. For example, with trees [level, null, currency], the level tree is
            // found first, the null is skipped, and the account tree is found third. The hierarchy
            // is then built and the loop ends. If either tree never appears, HierarchyResult is
            // left as the action returned it.
            foreach (var tree in result.ElementTrees.Where(t => t != null))
            {
                var rootElement = tree.Descendants.FirstOrDefault()?.Value as PlanningElement;
                if (rootElement == null)
                {
                    continue;
                }

                var rootElementType = rootElement.PlanningElementType;
                // A root of the currency element type marks the account tree.
                if (elementTypeFactory.CurrencyElementType.Equals(rootElementType))
                {
                    accountTree = tree;
                }
                else if (elementTypeFactory.LevelElementType.Equals(rootElementType))
                {
                    levelTree = tree;
                }

                // have we got the account and level element tree?
                if (accountTree != null && levelTree != null)
                {
                    // The hierarchy is built once, as soon as both trees are known. Before that
                    // point, a later tree of the same type overwrites an earlier one.
                    result.HierarchyResult = aggregator.GetOrganizationHierarchy(levelTree, accountTree);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the calendar result.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="planningDataProvider">The planning data provider.</param>
        /// <param name="elementFactory">The element factory.</param>
        /// <param name="isAlternateTimeHierarchySupported">Is alternate time hierarchy supported</param>
        /// <returns>A Calendar Result</returns>
        public static async Task<CalendarResult> GetCalendarResultAsync(
            DataInstance dataInstance,
            IPlanningDataProvider planningDataProvider,
            IPlanningElementFactory elementFactory,
            bool isAlternateTimeHierarchySupported)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            if (planningDataProvider == null)
            {
                throw new ArgumentNullException(nameof(planningDataProvider));
            }

            if (elementFactory == null)
            {
                throw new ArgumentNullException(nameof(elementFactory));
            }

            // Get the calendar structure.
            var provider = new CalendarProvider(
                planningDataProvider,
                elementFactory,
                int.MaxValue, // Level
                true,
                true,
                isAlternateTimeHierarchySupported);
            // The provider is built with int.MaxValue as its level argument. The tree is requested
            // with CancellationToken.None, so this call cannot be cancelled by the caller.
            var calendarTree = await provider.GetElementTree(dataInstance, System.Threading.CancellationToken.None).ConfigureAwait(false);

            // Nodes whose value is not a ReportCalendarElement are dropped. The rest are grouped
            // by the CalendarId of their identity, giving one group per calendar.
            var calendarGroups = calendarTree
                .Select(n => n.Value)
                .OfType<ReportCalendarElement>()
                .GroupBy(ce => (ce.Id as CalendarElementIdentity).CalendarId);

            // Each group becomes a SourceCalendar holding the calendar id and that calendar's
            // elements; the two middle arguments are passed as null.
            return new CalendarResult(calendarGroups.Select(c => new SourceCalendar(c.Key, null, null, c)));
        }

        /// <summary>
        /// A data provider action to get elements
        /// </summary>
        private sealed class GetReportElementResultAction : IPlanningDataProviderAction<ReportElementResult>
        {
            /// <summary>
            /// The data instance
            /// </summary>
            private readonly DataInstance dataInstance;

            /// <summary>
            /// The aggregator
            /// </summary>
            private readonly PlanningElementAggregator aggregator;

            /// <summary>
            /// Initializes a new instance of the <see cref="GetReportElementResultAction"/> class.
            /// </summary>
            /// <param name="dataInstance">The data instance.</param>
            /// <param name="aggregator">The aggregator.</param>
            /// <exception cref="System.ArgumentNullException">Thrown when parameter is null</exception>
            public GetReportElementResultAction(DataInstance dataInstance, PlanningElementAggregator aggregator)
            {
                // Both dependencies are required, because ExecuteAsync uses them without further
                // checks.
                this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
                this.aggregator = aggregator ?? throw new ArgumentNullException(nameof(aggregator));
            }

            /// <summary>
            /// Executes the asynchronous.
            /// </summary>
            /// <param name="cancellationToken">The cancellation token.</param>
            /// <returns>Task</returns>
            public async Task<ReportElementResult> ExecuteAsync(System.Threading.CancellationToken cancellationToken)
            {
                // The token is forwarded so that cancellation reaches the aggregator's fetch.
                return await this.aggregator.GetElementsAsync(this.dataInstance, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
