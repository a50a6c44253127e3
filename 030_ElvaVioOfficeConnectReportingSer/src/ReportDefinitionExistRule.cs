namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The report definition exists business rule
    /// </summary>
    /// <remarks>
    /// Copying and cutting ReportDefinition instances through the clipboard requires the
    /// existence of a ReportDefinition at one or more locations or else the clipboard
    /// will remain set to the previous operation. Until the introduction of this rule it
    /// was possible to put the clipboard into a bad state that would cause the applicaton
    /// to crash. This helps ensure that the clipboard remains safe to paste out of, even
    /// in the case that the control is in a state where the only available operation is
    /// Paste.
    /// </remarks>
    /// <seealso cref="OfficeConnect.Reporting.Services.IBusinessRule" />
    public class ReportDefinitionExistRule : IBusinessRule
    {
        /// <summary>
        /// The locations
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locations;

        /// <summary>
        /// if set to <c>true</c> [is cut operation].
        /// </summary>
        private readonly bool isCutOperation;

        /// <summary>
        /// The document
        /// </summary>
        private readonly Document document;

        /// <summary>
        /// The location manager
        /// </summary>
        private readonly ILocationManager locationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportDefinitionExistRule" /> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locations">The locations.</param>
        /// <param name="isCutOperation">if set to <c>true</c> [is cut operation].</param>
        /// <exception cref="System.ArgumentNullException">
        /// locations
        /// or
        /// locationManager
        /// </exception>
        public ReportDefinitionExistRule(Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.isCutOperation = isCutOperation;
            // Document may be null; IsValid then reports no elements found instead of throwing.
            this.document = document;
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            var isValid = false;

            // First throws on an empty sequence, so callers must pass at least one location; only
            // the first location decides which sheet is searched.
            var locationInfo = this.locations.First();
            var sheetInfo = locationInfo.GetSheetInfo();

            // An empty sheet key means the location is not tied to a sheet, so the rule fails
            // without looking anything up.
            if (sheetInfo.SheetKey != Guid.Empty)
            {
                var sheet = this.document?.GetSheet(sheetInfo.SheetKey);

                if (sheet != null)
                {
                    // Sheets without a report definition hold no report parts, leaving the rule
                    // invalid.
                    var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                    if (reportSheetDefinition != null)
                    {
                        // Every location is resolved against the first location's sheet
                        // definition; one criteria or label part anywhere in the selection is
                        // enough.
                        foreach (var location in this.locations)
                        {
                            var locationFromLocationInfo = this.locationManager.GetLocation(location);
                            var reportPart = reportSheetDefinition.GetPart(locationFromLocationInfo);

                            // A missing part counts as neither criteria nor label, so empty cells
                            // do not make the selection valid.
                            if (reportPart?.IsCriteria == true || reportPart?.IsLabel == true)
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Any path that does not find a part falls through to here with isValid still false.
            var message = this.isCutOperation ? Strings.NoElementsFoundForCut : Strings.NoElementsFoundForCopy;

            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : message };
        }
    }
}
