/*
 * Event data for PlanningModel notifications, always carrying the active planning view info and,
 * for element reloads, the sheet context that triggered them; any argument passed in must be
 * non-null.
 */
using System;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class PlanningModelEventArgs: EventArgs
    {
        public PlanningViewInfo ViewInfo { get; }
        public SheetContext SheetContext { get; }

        public PlanningModelEventArgs(PlanningViewInfo viewInfo, SheetContext sheetContext) : this(viewInfo)
        {
            SheetContext = sheetContext ?? throw new ArgumentNullException(nameof(sheetContext));
        }

        public PlanningModelEventArgs(PlanningViewInfo activePlanningViewInfo)
        {
            ViewInfo = activePlanningViewInfo ?? throw new ArgumentNullException(nameof(activePlanningViewInfo));
        }
    }
}
