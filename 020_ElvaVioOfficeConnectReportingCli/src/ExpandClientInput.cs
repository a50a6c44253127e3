/*
 * Packages the input for an expand action: the location being expanded, the hierarchy options,
 * whether descendants are wanted, and optional location overrides.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ExpandClientInput
    {
        #region Public Properties

        public HierarchyOptions HierarchyOptions { get; }
        public bool IsRow { get; }
        public bool IsDescendant { get; }
        public LocationOverrideInfo LocationOverrideInfo { get; }
        public ILocationInfo ExpandLocation { get; }

        #endregion

        #region Constructors
        
        public ExpandClientInput(ILocationInfo expandLocation, HierarchyOptions hierarchyOptions, bool isDescendant, LocationOverrideInfo overrideInfo)
        {
            ExpandLocation = expandLocation ?? throw new ArgumentNullException(nameof(expandLocation));
            HierarchyOptions = hierarchyOptions ?? throw new ArgumentNullException(nameof(hierarchyOptions));
            // IsRow is derived rather than passed in. It is true only when the location's target
            // identity equals the shared row identity; otherwise it is false.
            IsRow = expandLocation.TargetIdentity == LocationInfo.RowLocationInfoIdentity;
            IsDescendant = isDescendant;
            // The override info is optional and may be null.
            LocationOverrideInfo = overrideInfo;
        }

        #endregion
    }
}
