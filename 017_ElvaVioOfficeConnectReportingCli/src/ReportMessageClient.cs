using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Base class for displaying messages for errors, warnings, or info messages.
    /// Must be extended by the platform-specific client.
    /// </summary>
    public abstract class ReportMessageClient : IReportMessageClient
    {
        /// <summary>
        /// Read on every filter and sort call, so a changed settings object affects the next call,
        /// not results already returned.
        /// </summary>
        protected MessagesSettings MessageSettings { get; set; }

        protected ReportMessageClient(MessagesSettings messagesSettings)
        {
            // The filter and sort methods dereference the settings without checks, so a null value
            // is rejected here.
            MessageSettings = Throw.IfNull(messagesSettings, nameof(messagesSettings));
        }

        /// <summary>
        /// If the spreadsheet displays messages in a pane, this method removes that pane.
        /// For the add-in, this can also be used to release resources.
        /// </summary>
        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// Clears all messages related to this workbook.
        /// </summary>
        /// <param name="workbookIdentity">The identity of the workbook for whom messages are cleared.</param>
        public virtual void ClearMessages(Identity workbookIdentity)
        {
        }

        /// <summary>
        /// Removes error styling from cells with sheet references or workers that are within this workbook,
        /// typically so that they no longer appear as red.
        /// </summary>
        /// <param name="workbookIdentity">The identity of the workbook being closed.</param>
        public virtual void Close(Identity workbookIdentity)
        {
        }

        /// <summary>
        /// Displays a messages list to the user.  Used when reopining a spreadsheet, when we have not
        /// retrieved messages from the calc engine.
        /// </summary>
        public virtual Task DisplayExistingMessages(Identity workbookIdentity)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Filters the list of messages based on the display settings.
        /// </summary>
        /// <param name="messages">The full set of messages.</param>
        /// <returns>A subset of messages.</returns>
        protected internal IEnumerable<ReportMessage> FilterMessages(IEnumerable<ReportMessage> messages)
        {
            // Deferred query: the Show flags are read when the result is enumerated, not when this
            // method returns. Types other than Error, Warning and Info always pass.
            return messages.Where(message =>
            {
                if (!MessageSettings.ShowErrors && message.MessageType == ResultMessageType.Error)
                {
                    return false;
                }
                if (!MessageSettings.ShowWarnings && message.MessageType == ResultMessageType.Warning)
                {
                    return false;
                }
                if (!MessageSettings.ShowInformation && message.MessageType == ResultMessageType.Info)
                {
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Sorts the list of messages based on the display settings.
        /// </summary>
        /// <param name="messages">The list of messages, probably after FilterMessages() is applied.</param>
        /// <returns>The sorted set of messages.</returns>
        protected internal IEnumerable<ReportMessage> SortMessages(IEnumerable<ReportMessage> messages)
        {
            switch (MessageSettings.SortByColumn)
            {
                // Any unrecognised column falls back to this ordering, and SortDirection is
                // ignored here.
                case MessageListColumn.Type:
                default:
                    {
                        // Descending by the enum's numeric value, then by message text ascending,
                        // so types group in reverse declaration order.
                        return messages
                                .OrderByDescending(message => message.MessageType)
                                .ThenBy(message => message.Message);
                    }
                case MessageListColumn.Message:
                    {
                        // Only these single-key sorts honour SortDirection; ties keep input order
                        // because LINQ ordering is stable.
                        return MessageSettings.SortDirection == ListSortDirection.Ascending
                                        ? messages.OrderBy(m => m.Message)
                                        : messages.OrderByDescending(m => m.Message);
                    }
                case MessageListColumn.Sheet:
                    {
                        return MessageSettings.SortDirection == ListSortDirection.Ascending
                                        ? messages.OrderBy(m => m.Sheet)
                                        : messages.OrderByDescending(m => m.Sheet);
                    }
                case MessageListColumn.Row:
                    {
                        return MessageSettings.SortDirection == ListSortDirection.Ascending
                                        ? messages.OrderBy(m => m.Row)
                                        : messages.OrderByDescending(m => m.Row);
                    }
                case MessageListColumn.Column:
                    {
                        return MessageSettings.SortDirection == ListSortDirection.Ascending
                                        ? messages.OrderBy(m => m.Column)
                                        : messages.OrderByDescending(m => m.Column);
                    }
            }
        }

        /// <summary>
        /// Adds messages to the client's list of messages.  Generally appends and does not remove. DisplayMessages() will typically
        /// clear messages first.
        /// </summary>
        protected internal abstract Task AddMessagesCore(Identity workbookIdentity, IEnumerable<ReportMessage> reportMessages);

        /// <summary>
        /// Adds messages but does not refresh the UI.
        /// </summary>
        /// <param name="workbookClient">The instance of the workbook client whose messages will be added.</param>
        /// <param name="reportMessages">The messages to add.</param>
        public async Task AddMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages)
        {
            // Checked before Any() so a null sequence fails with its own parameter name rather
            // than an enumeration error.
            Throw.IfNull(reportMessages, nameof(reportMessages));
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // An empty sequence never reaches AddMessagesCore, so nothing is added and no sheet
            // lookups happen.
            if (reportMessages.Any())
            {
                // Set the sheet names since they may not be set until now because the sheet might not be open when these messages are retrieved.
                var sheetDetailsCache = new Dictionary<Guid, (string SheetName, int SheetIndex)>();

                // Materialised once so the input is enumerated a single time and entries can be
                // replaced by index.
                var messages = reportMessages.ToList();

                for (var index = 0; index < messages.Count; index++)
                {
                    var message = messages[index];

                    // Sheet Locations don't need to be resolved if we already have the sheet name.
                    if (string.IsNullOrEmpty(message.Sheet) && message.SheetKey != Guid.Empty)
                    {
                        // Look up sheet names in the cache
                        if (!sheetDetailsCache.TryGetValue(message.SheetKey, out var sheetDetails))
                        {
                            var worksheetClient = await workbookClient.GetWorksheetClientAsync(message.SheetKey).ConfigureAwait(false);
                            // A missing worksheet is cached as (null, 0) too, so it is not queried
                            // again, and the message stays without a name.
                            sheetDetails = worksheetClient != null
                                        ? (await worksheetClient.GetSheetNameAsync().ConfigureAwait(false), await worksheetClient.GetSheetIndexAsync().ConfigureAwait(false))
                                        : (null, 0);

                            // Cache sheet name
                            sheetDetailsCache[message.SheetKey] = sheetDetails;
                        }

                        // Update sheet information
                        messages[index] = new ReportMessage(message.Message, message.MessageType, message.SheetKey,
                            sheetDetails.SheetName, message.Row, message.Column)
                        { SheetIndex = sheetDetails.Item2 };
                    }
                }
                // Receives the list with resolved names and positions, not the original sequence.
                await AddMessagesCore(workbookClient.Identity, messages).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Displays the messages by clearing the current list and displaying only those messages.  Messages that have
        /// not been resolved are cached in IUnresolvedMessagesListener.  Underlying sheets need to be open before the sheet
        /// and location can be resolved.  Users will see the messages even if they are not able to resolve to a location.
        /// </summary>
        public async Task DisplayMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // Clearing runs first so the UI shows only this set, not messages from earlier calls.
            ClearMessages(workbookClient.Identity);
            await AddMessages(workbookClient, reportMessages).ConfigureAwait(false);
            // Display runs after all messages are added, since AddMessages does not refresh the
            // UI.
            await DisplayExistingMessages(workbookClient.Identity).ConfigureAwait(false);
        }
    }
}
