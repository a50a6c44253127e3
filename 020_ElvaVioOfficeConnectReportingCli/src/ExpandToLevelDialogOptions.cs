/*
 * Adds a target depth and an exclude-intermediate-generations flag to the expand dialog options,
 * passing the five shared flags to the base class.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ExpandToLevelDialogOptions : ExpandDialogOptions
    {
        #region Public Properties

        public int Depth { get; }

        public bool ExcludeIntermediateGenerations { get; }

        #endregion

        #region Constructors

        public ExpandToLevelDialogOptions(bool expandAfter, bool excludeNoDataDescendants, bool includeRootInjectedOnDescendants, bool excludeUncategorized, bool excludeElimination,
            bool excludeIntermediateGenerations, int depth) :
            base(expandAfter, excludeNoDataDescendants, includeRootInjectedOnDescendants, excludeUncategorized, excludeElimination)
        {
            ExcludeIntermediateGenerations = excludeIntermediateGenerations;
            // Depth is stored as given; zero or negative values are not rejected.
            Depth = depth;
        }

        #endregion
    }
}
