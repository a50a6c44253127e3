using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Extension API for the <see cref="Sheet"/> class.
    /// </summary>
    /// <remarks>These extension methods do not change the state of the <see cref="Sheet"/>.</remarks>
    public static class SheetExtensions
    {
        /// <summary>
        /// Gets the sheet's <see cref="ReportSheetDefinition"/> or creates it if it does not exist.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The <see cref="ReportSheetDefinition"/> of the sheet.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="sheet"/> is a null reference.</exception>
        public static ReportSheetDefinition GetOrCreateReportSheetDefinition(this Sheet sheet)
        {
            if (sheet == null)
                throw new System.ArgumentNullException(nameof(sheet));

            // Only one report definition is kept per sheet; it is added on first use and shared
            // after that.
            var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            if (reportSheetDefinition == null)
            {
                reportSheetDefinition = new ReportSheetDefinition();
                sheet.AddDefinition(reportSheetDefinition);
            }

            return reportSheetDefinition;
        }

        /// <summary>
        /// Gets the sheet's <see cref="ReportCriteria"/> at the specified location or creates it if it does not exist.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>The <see cref="ReportCriteria"/> of the sheet at the specified location.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="sheet"/> is a null reference.
        /// The <paramref name="location"/> is a null reference.
        /// </exception>
        public static ReportCriteria GetOrCreateReportCriteria(this Sheet sheet, Location location)
        {
            if (sheet == null)
                throw new System.ArgumentNullException(nameof(sheet));
            if (location == null)
                throw new System.ArgumentNullException(nameof(location));

            // This call can add a report definition to the sheet as a side effect, even when the
            // location already exists elsewhere.
            var reportSheetDefinition = sheet.GetOrCreateReportSheetDefinition();
            var part = reportSheetDefinition.GetPart(location);
            ReportCriteria reportCriteria;
            if (part != null)
            {
                // When the part at the location holds other content, this returns null rather than
                // replacing that content.
                reportCriteria = part.Content as ReportCriteria;
            }
            else
            {
                reportCriteria = new ReportCriteria();
                // A new part is added only when none exists at the location, so a repeated call
                // returns the same criteria.
                reportSheetDefinition.AddPart(location, reportCriteria);
            }

            return reportCriteria;
        }

        /// <summary>
        /// Gets the sheet's <see cref="ReportPart"/> at the specified location or creates it if it does not exist.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>The <see cref="ReportPart"/> of the sheet at the specified location.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="sheet"/> is a null reference.
        /// The <paramref name="location"/> is a null reference.
        /// </exception>
        public static ReportPart GetOrCreateReportPart(this Sheet sheet, Location location)
        {
            if (sheet == null)
                throw new System.ArgumentNullException(nameof(sheet));
            if (location == null)
                throw new System.ArgumentNullException(nameof(location));

            var reportSheetDefinition = sheet.GetOrCreateReportSheetDefinition();
            // The plain lookup runs first, so an existing part is returned without going through
            // the create path.
            return reportSheetDefinition.GetPart(location) ?? reportSheetDefinition.GetOrCreatePart(location);
        }

        /// <summary>
        /// Gets the sheet's <see cref="ReportPart"/> at the specified location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>The <see cref="IReportPartContent"/> of the sheet at the specified location.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="sheet"/> is a null reference.
        /// The <paramref name="location"/> is a null reference.
        /// </exception>
        public static IReportPartContent GetReportPartContent(this Sheet sheet, Location location)
        {
            if (sheet == null)
                throw new System.ArgumentNullException(nameof(sheet));
            if (location == null)
                throw new System.ArgumentNullException(nameof(location));

            var part = sheet.GetReportPart(location);
            return part?.Content;
        }

        /// <summary>
        /// Gets the sheet's <see cref="ReportPart"/> at the specified location.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>The <see cref="ReportPart"/> of the sheet at the specified location.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="sheet"/> is a null reference.
        /// The <paramref name="location"/> is a null reference.
        /// </exception>
        public static ReportPart GetReportPart(this Sheet sheet, Location location)
        {
            if (sheet == null)
                throw new System.ArgumentNullException(nameof(sheet));
            if (location == null)
                throw new System.ArgumentNullException(nameof(location));

            // Unlike the create methods, this does not add a definition to a sheet that has none;
            // it returns null instead.
            var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            return reportSheetDefinition?.GetPart(location);
        }

        /// <summary>
        /// Removes the locations associated with the specified sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="sheet"/> is a null reference.</exception>
        public static async Task RemoveLocations(this Sheet sheet, string bookName, ILocationManagerAsync locationManager)
        {
            Throw.IfNull(sheet, nameof(sheet));
            // The book name is checked before the location manager, so a null manager passes
            // validation and the method then does nothing.
            Throw.IfNullOrEmpty(bookName, nameof(bookName));

            if (sheet.GetDefinition<ReportSheetDefinition>() is ReportSheetDefinition reportSheetDefinition && locationManager != null)
            {
                Logger.WriteInformation("Locations for the sheet (id = '{0}') are being removed.", sheet.Id);

                // A set is used because a part's location and its suppression locations can map to
                // the same sheet location.
                var locations = new System.Collections.Generic.HashSet<Location>();
                foreach (ReportPart part in reportSheetDefinition.GetParts())
                {
                    // The locations are created one at a time, in part order, before a single
                    // removal call covers all of them.
                    Location location = await CreateSheetLocationAsync(locationManager, bookName, sheet, part.Location).ConfigureAwait(false);
                    locations.Add(location);

                    foreach (Location suppressionLocation in part.Suppressions.SuppressionLocations)
                    {
                        Location suppressionSheetLocation = await CreateSheetLocationAsync(locationManager, bookName, sheet, suppressionLocation).ConfigureAwait(false);
                        locations.Add(suppressionSheetLocation);
                    }
                }

                // The manager is called only when there is something to remove.
                if (locations.Count > 0)
                {
                    await locationManager.RemoveLocationsAsync(locations).ConfigureAwait(false);
                }
            }
        }

        private static async Task<Location> CreateSheetLocationAsync(ILocationManagerAsync locationManager, string bookName, Sheet sheet, Location location)
        {
            // The part location is rebuilt relative to this book and sheet; false is passed as the
            // second argument of CreateLocationAsync.
            return await locationManager.CreateLocationAsync(LocationHelper.GetLocationInfo(bookName, sheet.Id, location.LocationInfo), false).ConfigureAwait(false);
        }
    }
}
