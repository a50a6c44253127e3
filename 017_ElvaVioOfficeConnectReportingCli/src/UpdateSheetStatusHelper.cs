/*
 * Turns sheet state into localized status text: DateTime.MinValue means the sheet was never
 * refreshed, any other time is shown in local time under the current culture, and pending changes
 * select the not-current label.
 */
using System;
using System.Globalization;
using ElvaVio.OfficeConnect.Reporting.Clients.Properties;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
   public static class UpdateSheetStatusHelper
   {
      public static string GetRefreshedStatus(DateTime lastRefreshTime)
      {
         return (lastRefreshTime != DateTime.MinValue) ?
            string.Format(CultureInfo.CurrentCulture, Resources.LabelTextSheetRefreshTime, lastRefreshTime.ToLocalTime()) :
            Resources.LabelTextBookNotRefreshed;
      }

      public static string GetCurrentStatus(bool hasChanges)
      {
         return hasChanges ?
            Resources.LabelTextNotCurrent :
            Resources.LabelTextCurrent;
      }
   }
}
