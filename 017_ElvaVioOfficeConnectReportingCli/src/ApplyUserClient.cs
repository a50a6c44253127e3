/*
 * Shows the reporting prompts that ask the user where and how to apply an element, and turns each
 * answer into an enum value. Custom dialogs are built from static buttons that each carry a typed
 * payload, either a LocationType or a ReplacePromptResponse. After the dialog closes, the clicked
 * button id is mapped back to that payload, and any outcome other than a custom button becomes a
 * None or Cancel value. Simple yes/no and yes/no/cancel questions go straight to the dialog
 * client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class ApplyUserClient : IApplyUserClient
    {
        private readonly IDialogClientAsync dialogClient;

        /// <summary>
        /// These string ids identify buttons in the dialog result; each is paired with a static
        /// button whose payload is returned when it is clicked.
        /// </summary>
        internal const string RowButton = "rowButton";

        private static readonly ApplicationMessageButton rowButton = new ApplicationMessageButton<LocationType>(RowButton, Resources.RowButtonLabel, LocationType.Row);

        internal const string ColumnButton = "columnButton";

        private static readonly ApplicationMessageButton columnButton =
            new ApplicationMessageButton<LocationType>(ColumnButton, Resources.ColumnButtonLabel, LocationType.Column);

        internal const string CellButton = "cellButton";

        private static readonly ApplicationMessageButton cellButton =
            new ApplicationMessageButton<LocationType>(CellButton, Resources.CellButtonLabel, LocationType.Cell);

        internal const string ReplaceButton = "replaceButton";

        private static readonly ApplicationMessageButton replaceButton =
            new ApplicationMessageButton<ReplacePromptResponse>(
                ReplaceButton,
                Resources.ReplaceButtonLabel,
                ReplacePromptResponse.Replace);

        internal const string AppendButton = "appendButton";

        private static readonly ApplicationMessageButton appendButton =
            new ApplicationMessageButton<ReplacePromptResponse>(
                AppendButton,
                Resources.AppendButtonLabel,
                ReplacePromptResponse.Append);

        public ApplyUserClient(IDialogClientAsync dialogClient)
        {
            this.dialogClient = Throw.IfNull(dialogClient, nameof(dialogClient));
        }

        public async Task<LocationType> WarnAboutApplyingToSingleCellAsync()
        {
            var msg = new ApplicationMessage(
                Resources.ApplyToSingleCellMessage,
                new[] { rowButton, columnButton, cellButton, ApplicationMessageButton.Cancel },
                defaultCancelMessageButtonId: ApplicationMessageButton.Cancel.Id);

            var result = await dialogClient.ShowMessageAsync(msg)
                .ConfigureAwait(false);

                var locationTypeResult = msg.GetButtonResult<LocationType>(result);

                // Only a result of Other, meaning one of the three custom buttons, returns its
                // LocationType; Cancel gives LocationType.None.
                return locationTypeResult.MessageResult == MessageResult.Other
                    ? locationTypeResult.Result
                    : LocationType.None;
        }

        public async Task<bool> WarnAboutApplyingToMultipleCellsAsync()
        {
            return await dialogClient.GetYesNoInputAsync(Resources.ApplyToMultipleCellsMessage).ConfigureAwait(false);
        }

        public async Task<ReplacePromptResponse> ShouldReplaceExistingElementsAsync(
            IEnumerable<ILocationInfo> locationInfo,
            bool canReplace,
            bool mustReplace,
            string elementType)
        {
            // A null or empty selection, or a case where replacement is not allowed, returns
            // ApplyToAll without any prompt, even when mustReplace is true.
            if (locationInfo.IsNullOrEmpty() || !canReplace)
            {
                return ReplacePromptResponse.ApplyToAll; //No need to prompt if there's no elements to will potentially be replaced
            }

            // The prompt wording follows only the first location's cell type, so a mixed selection
            // is described by its first entry.
            var locationType = locationInfo.First().GetCellType();
            // Only the must-replace texts are formatted with elementType; the can-replace texts
            // are used as they are. A location type other than row, column or cell yields an empty
            // prompt.
            var prompt = mustReplace ? string.Format(CultureInfo.CurrentCulture, GetResourceText(locationType, mustReplace), elementType) : GetResourceText(locationType, mustReplace);

            // When replacement is mandatory the user gets a plain Yes/No: Yes maps to Replace and
            // No to Cancel, with no Append option.
            if (mustReplace)
            {
                var result = await dialogClient.GetYesNoInputAsync(prompt)
                    .ConfigureAwait(false);

                if (result)
                {
                    return ReplacePromptResponse.Replace;
                }
                return ReplacePromptResponse.Cancel;
            }

            var msg = new ApplicationMessage(
                prompt,
                new[] { replaceButton, appendButton, ApplicationMessageButton.Cancel },
                defaultCancelMessageButtonId: ApplicationMessageButton.Cancel.Id);

            var buttonResultId = await dialogClient.ShowMessageAsync(msg)
                .ConfigureAwait(false);

                var placementResult = msg.GetButtonResult<ReplacePromptResponse>(buttonResultId);
                // Replace or Append come from the clicked button's payload; Cancel or any other
                // outcome maps to Cancel.
                return placementResult.MessageResult == MessageResult.Other ? placementResult.Result :
                    ReplacePromptResponse.Cancel;
        }

        public async Task<BreakGroupPromptResponse> ShouldBreakExistingGroupAsync()
        {
            var result =
                await dialogClient.GetYesNoCancelInputAsync(Resources.BreakOrKeepReportGroupMessage)
                    .ConfigureAwait(false);

            // The three-way answer is a nullable bool: null gives Cancel, true gives Break and
            // false gives NoBreak.
            if (result == null)
            {
                return BreakGroupPromptResponse.Cancel;
            }

            return result.Value ? BreakGroupPromptResponse.Break : BreakGroupPromptResponse.NoBreak;
        }

        public async Task ShowMessageAsync(string message)
        {
           await dialogClient.ShowMessageAsync(message).ConfigureAwait(false);
        }

        private static string GetResourceText(LocationType locationType, bool mustReplace)
        {
            switch (locationType)
            {
                case LocationType.Row: return !mustReplace ? Resources.CanReplaceElementInRows : Resources.MustReplaceElementInRows;
                case LocationType.Column: return !mustReplace ? Resources.CanReplaceElementInColumns : Resources.MustReplaceElementInColumns;
                case LocationType.Cell: return !mustReplace ? Resources.CanReplaceElementInCells : Resources.MustReplaceElementInCells;
                default: return string.Empty;
            }
        }
    }
}
