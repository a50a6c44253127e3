/*
 * Holds the immutable input for applying a report group: how it is applied, its display name, and
 * the selected locations and elements. The constructor validates the apply type and both
 * collections and does not check the display name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public sealed class ReportGroupApplyInput
    {
        public ReportGroupApplyType GroupApplyType { get; }

        public string DisplayName { get; }

        public IEnumerable<ILocationInfo> SelectedLocations { get; }

        public IEnumerable<EntityIdentity> SelectedElements { get; }

        public ReportGroupApplyInput(ReportGroupApplyType groupApplyType, string displayName, IEnumerable<ILocationInfo> selectedLocations, IEnumerable<EntityIdentity> selectedElements)
        {
            // Enum.IsDefined rejects values cast from integers that are not declared members, so
            // (ReportGroupApplyType)99 throws InvalidEnumArgumentException.
            if (!Enum.IsDefined(typeof(ReportGroupApplyType), groupApplyType))
            {
                throw new InvalidEnumArgumentException(nameof(groupApplyType), (int)groupApplyType, typeof(ReportGroupApplyType));
            }

            this.SelectedLocations = selectedLocations ?? throw new ArgumentNullException(nameof(selectedLocations));
            this.SelectedElements = selectedElements ?? throw new ArgumentNullException(nameof(selectedElements));
            this.GroupApplyType = groupApplyType;
            // DisplayName is not validated, so null or empty names are accepted as given.
            this.DisplayName = displayName;
        }
    }
}
