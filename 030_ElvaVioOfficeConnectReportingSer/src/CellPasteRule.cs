using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The cell paste rule
    /// </summary>
    /// <seealso cref="IBusinessRule" />
    public class CellPasteRule : IBusinessRule
    {
        /// <summary>
        /// The locations
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locations;

        /// <summary>
        /// The copy definition information
        /// </summary>
        private readonly CopyDefinitionInfo copyDefinitionInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellPasteRule"/> class.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="copyDefinitionInfo">The copy definition information.</param>
        /// <exception cref="System.ArgumentNullException">
        /// locations
        /// or
        /// copyDefinitionInfo
        /// </exception>
        public CellPasteRule(IEnumerable<ILocationInfo> locations, CopyDefinitionInfo copyDefinitionInfo)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.copyDefinitionInfo = copyDefinitionInfo ?? throw new ArgumentNullException(nameof(copyDefinitionInfo));
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            var isValid = true;

            // True when at least one copied definition targets a single cell; definitions with no
            // location are skipped rather than throwing.
            var copyDefinitionHasCriteria = this.copyDefinitionInfo.ReportDefinitions.Any(d => d.LocationInfo != null && d.LocationInfo.GetTargetLocationInfoIdentity() == LocationInfo.CellLocationInfoIdentity);
            var hasCell = this.locations.Any(l => l.GetTargetLocationInfoIdentity() == LocationInfo.CellLocationInfoIdentity);

            var copyCount = this.copyDefinitionInfo.ReportDefinitions.Count();
            var locationsCount = this.locations.Count();

            // Counts differ when the copied set and the selected target differ in size, e.g. 3
            // copied definitions pasted onto 1 selected location.
            var isMultipleCopy = locationsCount != copyCount;

            // Only a size mismatch is checked for shape: a mismatch is rejected when exactly one
            // side is cell-targeted, so equal counts always pass here.
            if (isMultipleCopy && copyDefinitionHasCriteria != hasCell)
            {
                isValid = false;
            }

            // The message is picked even when valid so the cut or copy wording matches the pending
            // clipboard operation.
            var invalidPasteMessage = this.copyDefinitionInfo.IsCutOperation ? Strings.InvalidPasteShapeSelectedAfterCut : Strings.InvalidPasteShapeSelectedAfterCopy;

            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : invalidPasteMessage };
        }
    }
}
