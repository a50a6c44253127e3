using System;
using System.Globalization;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public static class ExpandHelper
    {
        /// <summary>
        /// Verifies whether the user wants to permit the expand to proceed while potentially turning
        /// off the NoData filtering if applicable
        /// </summary>
        /// <param name="dialogClient">Dialog client</param>
        /// <param name="overrideInfo">The criteria attempted to be overridden on the region</param>
        /// <exception cref="ArgumentNullException">When the Dialog Client is null</exception>
        /// <exception cref="ArgumentNullException">When the Override Info is null</exception>
        /// <returns>Returns whether the expand operation should proceed or not.</returns>
        public static bool VerifyExcludeNoDataExpand(IDialogClient dialogClient, LocationOverrideInfo overrideInfo)
        {
            if (dialogClient == null)
            {
                throw new ArgumentNullException(nameof(dialogClient));
            }

            if (overrideInfo == null)
            {
                throw new ArgumentNullException(nameof(overrideInfo));
            }

            string message = null;
            // Page and row overrides name the first overridden element type in the prompt; cell
            // overrides use a fixed message. Any other override type leaves the message null.
            switch (overrideInfo.OverrideType)
            {
                case LocationOverrideType.Page:
                case LocationOverrideType.Row:
                    message = string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ExpandCantFilterNoDataWithRowOverridesMessage,
                        overrideInfo.ElementTypes.FirstOrDefault()?.Name ?? Strings.UnknownElementName);
                    break;

                case LocationOverrideType.Cell:
                    message = Strings.ExpandCantFilterNoDataWithCellOverridesMessage;
                    break;
            }

            // With no message the expand proceeds without a prompt; otherwise the user's yes or no
            // decides it.
            return string.IsNullOrEmpty(message) || dialogClient.GetYesNoInput(message);
        }
    }
}
