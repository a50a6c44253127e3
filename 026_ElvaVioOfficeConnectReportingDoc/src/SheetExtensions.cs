/*
 * Sheet extensions collect ReportElementSets from a sheet's ReportSheetDefinition, both its own
 * criteria and every part's criteria, and overwrite their instance identity.
 */
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class SheetExtensions
    {
        /// <summary>
        /// Update data instance identity on all element sets in sheet
        /// </summary>
        public static void UpdateDataInstanceIdentity(this Sheet sheet, Identity instanceIdentity)
        {
            if (sheet == null)
            {
                throw new System.ArgumentNullException(nameof(sheet));
            }
            if (instanceIdentity == null)
            {
                throw new System.ArgumentNullException(nameof(instanceIdentity));
            }
            var elementSets = sheet.GetAllElementSets();
            foreach (var elementSet in elementSets)
            {
                // Every set is assigned unconditionally, including those already holding this
                // identity.
                elementSet.InstanceIdentity = instanceIdentity;
            }
        }

        internal static System.Collections.Generic.IEnumerable<ReportElementSet> GetAllElementSets(this Sheet sheet)
        {
            if (sheet == null)
            {
                throw new System.ArgumentNullException(nameof(sheet));
            }
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                // A sheet without a report definition contributes no element sets.
                return Enumerable.Empty<ReportElementSet>();
            }
            var sheetElementSets = sheetDefinition.Criteria?.ElementSets ?? Enumerable.Empty<ReportElementSet>();
            // Parts without criteria are skipped. The result lists the sheet's own sets first,
            // then the part sets in part order.
            var partElementSets = sheetDefinition.GetParts()
                .Where(p => p.Criteria != null)
                .SelectMany(p => p.Criteria.ElementSets);
            return sheetElementSets.Concat(partElementSets);
        }
    }
}
