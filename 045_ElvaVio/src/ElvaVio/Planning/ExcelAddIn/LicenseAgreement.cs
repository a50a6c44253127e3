using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Shows the terms of the licence agreement.
    /// </summary>
    internal static class LicenseAgreement
    {
        /// <summary>
        /// Shows the licence agreement; accepting it again records the acceptance as the start-up
        /// check does.
        /// </summary>
        public static void ShowOnlineTerms()
        {
            using (var form = new LicenseAgreementForm { ProductDisplayName = CommonStrings.PlanningProductName })
            {
                form.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }
    }
}
