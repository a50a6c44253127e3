/*
 * Immutable set of flags chosen in an expand dialog: whether to expand afterwards, and which kinds
 * of descendants to include or exclude. It is the options type carried by ExpandDialogResult and
 * the base of the expand-to-level options.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ExpandDialogOptions
    {
        #region Public Properties

        public bool ExpandAfter { get; }

        public bool ExcludeNoDataDescendants { get; }

        public bool IncludeRootInjectedOnDescendants { get; }

        public bool ExcludeUncategorized { get; }

        public bool ExcludeElimination { get; }

        #endregion

        #region Constructors

        public ExpandDialogOptions(bool expandAfter, bool excludeNoDataDescendants, bool includeRootInjectedOnDescendants, bool excludeUncategorized,
            bool excludeElimination)
        {
            ExpandAfter = expandAfter;
            ExcludeNoDataDescendants = excludeNoDataDescendants;
            IncludeRootInjectedOnDescendants = includeRootInjectedOnDescendants;
            ExcludeUncategorized = excludeUncategorized;
            ExcludeElimination = excludeElimination;
        }

        #endregion
    }
}
