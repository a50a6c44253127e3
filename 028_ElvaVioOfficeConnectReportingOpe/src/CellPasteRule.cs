/*
 * Checks a paste target against the clipboard content. The paste is rejected only when the number
 * of copied definitions differs from the number of target locations and exactly one side contains
 * a cell-type location. IsValid reads the two fields set by the constructor and returns a
 * RuleResult. The error text depends on whether the clipboard holds a cut or a copy.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Validate whether the paste operation is valid when copy in Single Cell
    /// </summary>
    public class CellPasteRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly CopyDefinitionInfo copyDefinitionInfo;

        /// <summary>
        /// Initialize CellPasteRule
        /// </summary>
        /// <param name="locations">Instance of RowInfo</param>
        /// <param name="copyDefinitionInfo">Instances of CopyDefinitionInfo</param>
        public CellPasteRule(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo copyDefinitionInfo)
        {
            this.locations = locations ?? throw new ArgumentNullException("locations");
            this.copyDefinitionInfo = copyDefinitionInfo ?? throw new ArgumentNullException("copyDefinitionInfo");
        }

        /// <summary>
        /// Validate Paste operation
        /// </summary>
        /// <returns>Returns RuleResult</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;
            // A definition with a null LocationInfo is skipped rather than compared. Because Any
            // is used, one cell location among several definitions is enough to set the flag.
            bool isCopyLocationCell = copyDefinitionInfo.ReportDefinitions.Any(d => d.LocationInfo != null
                                      && LocationHelper.GetTargetLocationInfoIdentity(d.LocationInfo) == LocationInfo.CellLocationInfoIdentity);
            bool isPasteLocationCell = locations.Any(l => LocationHelper.GetTargetLocationInfoIdentity(l) == LocationInfo.CellLocationInfoIdentity);
            int count = copyDefinitionInfo.ReportDefinitions.Count();
            // True when the counts differ, e.g. 3 copied definitions pasted onto 1 selected
            // location. With equal counts, such as 3 onto 3, the cell-shape mismatch below is
            // never checked and the paste stays valid.
            bool isNotMultiSelection = locations.Count() != count ? true : false;

            // Rejected when, for example, a cell was copied but the target contains no cell
            // location, or the reverse.
            if (isNotMultiSelection && isCopyLocationCell != isPasteLocationCell)
            {
                isValid = false;
            }

            // The message is chosen before validity is known but is returned only when the result
            // is invalid.
            string errorMessage = copyDefinitionInfo.IsCutOperation ?
                                             Strings.InvalidPasteShapeSelectedAfterCut :
                                             Strings.InvalidPasteShapeSelectedAfterCopy;

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : errorMessage
            };
        }
    }
}
