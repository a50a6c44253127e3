/*
 * Reads and applies part suppression settings for selected locations, with separate validation and
 * applicability checks.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public interface IPartSuppressionsService
    {
        bool Validate(IEnumerable<Locations.ILocationInfo> selectedLocations);
        bool CanApply(IEnumerable<Locations.ILocationInfo> selectedLocations);
        /// <summary>
        /// The returned settings have the type ApplyToSelectedLocations takes, so they can be
        /// edited and passed back.
        /// </summary>
        DocumentModel.PartSuppressions GetPartSuppressions(IEnumerable<Locations.ILocationInfo> selectedLocations);
        void ApplyToSelectedLocations(DocumentModel.PartSuppressions partSuppressions, IEnumerable<Locations.ILocationInfo> selectedLocations, bool editSuppressionLocations);
    }
}
