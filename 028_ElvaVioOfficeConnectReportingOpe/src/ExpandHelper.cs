using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// An operation metadata class used for showing details.
    /// </summary>
    public static class ExpandHelper
    {
        /// <summary>
        /// Verify whether or not the expand can take place given ExcludeNoData configurations.
        /// </summary>
        /// <param name="dialogClient">The dialog client used to ask the user.</param>
        /// <param name="overrideInfo">The override information for the expanded location.</param>
        /// <returns>True when the expand may proceed, false otherwise.</returns>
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

            // Row and Page overrides share one message that names the first overriding element
            // type, with a fallback name when there is none. Cell overrides have their own
            // message. Any other override type produces no message.
            switch (overrideInfo.OverrideType)
            {
                
                case LocationOverrideType.Row:
                case LocationOverrideType.Page:
                    message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ExpandCantFilterNoDataWithRowOverridesMessage, overrideInfo.ElementTypes.FirstOrDefault()?.Name ?? Strings.UnknownElementName);

                    break;
                case LocationOverrideType.Cell:
                    message = Strings.ExpandCantFilterNoDataWithCellOverridesMessage;
                    break;

                default:
                    break;
            }

            // With no message the expand goes ahead without asking; otherwise the user's yes or no
            // decides.
            return string.IsNullOrEmpty(message) || dialogClient.GetYesNoInput(message);
        }
    }
}
