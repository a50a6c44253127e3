/*
 * Tab pages whose display text differs from their names, for example Review shows "Link Detail".
 */
using System.ComponentModel;

namespace Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes {
    public enum TabPageNames {
        [Description( "Link Detail" )]
        Review = 0,
        [Description( "Show Results" )]
        FolioReview = 1,
        [Description( "Workbook Links" )]
        CrossfireLinks = 2
    }
}
