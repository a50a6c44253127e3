using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Gets the report elements of a workbook's data session and tells the listeners when the
    /// request is canceled or fails.
    /// </summary>
    public class GetElementsService : IGetElementsService
    {
        /// <inheritdoc />
        public event EventHandler UnexpectedError;

        /// <inheritdoc />
        public event EventHandler<GetElementsErrorEventArgs> OnError;

        /// <inheritdoc />
        public event EventHandler<GetElementsCanceledEventArgs> Canceled;

        /// <inheritdoc />
        public Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession)
        {
            return this.GetElements(workbookIdentity, dataSession, GetElementsOption.Standard);
        }

        /// <inheritdoc />
        public async Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            Throw.IfNull(dataSession, nameof(dataSession));

            // The instance is taken before the request, so the events name the instance that was
            // asked for even when the session moves on to another one meanwhile.
            var dataInstance = dataSession.DataInstance;

            try
            {
                return await dataSession.GetElementsAsync(getElementsOption, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e) when (IsOfType<OperationCanceledException>(e))
            {
                Logger.WriteVerbose("Getting elements canceled.");
                this.Canceled?.Invoke(this, new GetElementsCanceledEventArgs(dataInstance));
            }
            catch (Exception e) when (IsOfType<DataAdapterException>(e) || IsOfType<ElementAccessException>(e))
            {
                Logger.LogException(e, "Error getting elements.");
                this.OnError?.Invoke(this, new GetElementsErrorEventArgs(dataInstance, e));
            }
            catch (Exception e) when (!e.IsCriticalException())
            {
                Logger.LogException(e, "Unexpected error getting elements.");
                this.UnexpectedError?.Invoke(this, EventArgs.Empty);
            }

            return null;
        }

        private static bool IsOfType<T>(Exception exception)
            where T : Exception
        {
            return exception is T || (exception is AggregateException aggregate && aggregate.Flatten().InnerException is T);
        }
    }
}
