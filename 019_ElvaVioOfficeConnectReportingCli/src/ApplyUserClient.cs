/*
 * Asks the user how master data or report elements should be applied to sheet locations, and turns
 * each answer into an enum value for the caller. Dialogs are created per call and disposed once
 * the answer is read. Yes/no questions and the group-breaking prompt use helpers inherited from
 * ReportGroupUserClient. The replace prompt builds its message from the first location's target
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Common;
using CommonStrings = ElvaVio.OfficeConnect.Common.CommonStrings;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ApplyUserClient : ReportGroupUserClient, IApplyUserClient
    {
        #region IApplyUserClient Members

        /// <inheritdoc />
        public LocationType WarnAboutApplyingToSingleCell()
        {
            // ShowDialog blocks until the user closes the dialog, so Choice is final when it is
            // read below.
            using (ApplyMasterData maskingDataDialog = new ApplyMasterData())
            {
                maskingDataDialog.ShowDialog();

                // Cancel and any unmapped choice fall through to SheetInvalid. Only the three
                // scoped choices yield a real location type.
                switch (maskingDataDialog.Choice)
                {
                    case ApplyMasterData.ApplyMasterDataChoice.OnlyToRow:
                        return LocationType.SheetRow;

                    case ApplyMasterData.ApplyMasterDataChoice.OnlyToColumn:
                        return LocationType.SheetColumn;

                    case ApplyMasterData.ApplyMasterDataChoice.OnlyToCell:
                        return LocationType.SheetCell;

                    case ApplyMasterData.ApplyMasterDataChoice.Cancel:
                    default:
                        return LocationType.SheetInvalid;
                }
            }
        }

        /// <inheritdoc />
        public bool WarnAboutApplyingToMultipleCells()
        {
            return GetYesNoInput(Strings.ApplyToMultipleCellsMessage);
        }

        /// <inheritdoc />
        public ReplacePromptResponse ShouldReplaceExistingElements(IEnumerable<ILocationInfo> locationInfo, bool canReplace, bool mustReplace, string elementType)
        {
            // With no locations, or when replacement is not allowed, the result is Append and no
            // prompt is shown.
            if (locationInfo.IsNullOrEmpty() || !canReplace)
            {
                return ReplacePromptResponse.Append;
            }

            // Only the first location sets the target wording. For example, a row identity makes
            // the message name a row, even if later locations differ.
            LocationInfoIdentity targetIdentity = LocationHelper.GetTargetLocationInfoIdentity(locationInfo.First());
            string applyTargetType = GetApplyTargetType(targetIdentity);

            string promptMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.CanReplaceElementMessage, applyTargetType);

            // When replacement is mandatory, appending is not offered: yes replaces, and no
            // returns DoNothing. The message is rebuilt to also name the element type.
            if (mustReplace)
            {
                promptMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.MustReplaceElementMessage, elementType, applyTargetType);

                if (GetYesNoInput(promptMessage))
                {
                    return ReplacePromptResponse.ReplaceExistingElement;
                }

                return ReplacePromptResponse.DoNothing;
            }

            using (CommandMessageBox dlg = new CommandMessageBox(
                CommonStrings.ProductName,
                promptMessage,
                Strings.ReplaceButton,
                Strings.AppendButton,
                Strings.Cancel))
            {
                // Yes replaces, No appends to the existing element, and any other result, such as
                // cancelling or closing, does nothing.
                switch (dlg.ShowDialog())
                {
                    case System.Windows.Forms.DialogResult.Yes:
                        return ReplacePromptResponse.ReplaceExistingElement;

                    case System.Windows.Forms.DialogResult.No:
                        return ReplacePromptResponse.AppendToExistingElement;

                    default:
                        return ReplacePromptResponse.DoNothing;                     
                }
            }
        }

        /// <summary>
        /// Maps a location identity to its localized label for the prompt. A null or unrecognized
        /// identity gives an empty string, so the formatted message has no target word.
        /// </summary>
        private static string GetApplyTargetType(LocationInfoIdentity location)
        {
            if (ReferenceEquals(location, null))
            {
                return string.Empty;
            }

            if (location == LocationInfo.RowLocationInfoIdentity)
            {
                return Strings.Row;
            }

            if (location == LocationInfo.ColumnLocationInfoIdentity)
            {
                return Strings.Column;
            }

            if (location == LocationInfo.CellLocationInfoIdentity)
            {
                return Strings.Cell;
            }

            return string.Empty;
        }

        /// <inheritdoc />
        public BreakGroupPromptResponse ShouldBreakExistingGroup(Interfaces.IWorkbookClient workbookClient)
        {
            // Rejects a null client before any prompt is shown.
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            return GetBreakGroupPromptResponse(Strings.BreakOrKeepReportGroupMessage);
        }

        #endregion
    }
}
