/*
 * Confirms that a selection holds at least one report part that is a criteria or a label, so a
 * copy or cut has something to act on. The sheet is resolved from the first selected location
 * only, and its ReportSheetDefinition is then looked up in the document. Each selected location is
 * mapped through the location manager to a part of that definition. The rule fails when the sheet
 * key is empty, when the document, sheet or definition is missing, or when no matching part is
 * found. The error text follows the cut flag.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Validate whether ReportPart exists in selection range
    /// </summary>
    public class ReportDefinitionExistRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly bool isCutOperation;
        private readonly Document document;
        private readonly ILocationManager locationManager;

       
        /// <summary>
        /// Initialize ReportDefinitionExistRule
        /// </summary>
        /// <param name="document">Instance of Document</param>
        /// <param name="locationManager">Instance of Location Manager</param>
        /// <param name="locations">Instance of RowInfo</param>
        /// <param name="isCutOperation">flag of clipboard performs cutting or not</param>
        public ReportDefinitionExistRule(Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            // Unlike locationManager, document may be null. IsValid then reports the result as
            // invalid instead of throwing.
            this.locations = locations == null ? throw new ArgumentNullException("locations") : locations;
            this.isCutOperation = isCutOperation;
            this.document = document;
            this.locationManager = locationManager ?? throw new ArgumentNullException("locationManager");
        }

        /// <summary>
        /// Check IsValid
        /// </summary>
        /// <returns>Returns RuleResult</returns>
        public RuleResult IsValid()
        {
            bool isValid = false;
            // First throws on an empty sequence, so locations must contain at least one item.
            // Every location is looked up on this first location's sheet.
            ILocationInfo scopeLocation = locations.First();
            SheetInfo sheetInfo = scopeLocation.GetSheetInfo();

            // An empty sheet key leaves nothing to search, so isValid stays false.
            if (sheetInfo.SheetKey != Guid.Empty) 
            {
                Sheet sheet = this.document?.GetSheet(sheetInfo.SheetKey);
                ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

                if (sheetDefinition != null) 
                {
                    foreach (var location in locations)
                    {
                        ReportPart partContent = sheetDefinition.GetPart(locationManager.GetLocation(location));
                        // Comparing with true treats a null part, meaning there is no part at that
                        // location, as a non-match.
                        if(partContent?.IsCriteria == true || partContent?.IsLabel == true)
                        {
                            isValid = true;
                            // The search stops at the first criteria or label part, so the
                            // remaining locations are not looked up.
                            break;
                        }
                    }
                }
            }
            string errorMessage = isCutOperation ?
                                             Strings.NoElementsFoundForCut :
                                             Strings.NoElementsFoundForCopy;

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : errorMessage
            };
        }
    }
}
