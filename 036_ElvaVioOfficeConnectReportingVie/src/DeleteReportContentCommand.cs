/*
 * Deletes report content tree items through the location definition facade; it is enabled only
 * when every item reports CanDelete.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public sealed class DeleteReportContentCommand : ReportContentCommand
    {
        public DeleteReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade)
            : base(locationDefinitionFacade)
        {
        }

        protected override bool CanExecute(IEnumerable<ReportContentTreeItem> items)
        {
            // All is true for an empty sequence, so an empty selection counts as deletable.
            return items.All(i => i.CanDelete);
        }

        protected override void Execute(IEnumerable<ReportContentTreeItem> items)
        {
            // The items are copied into an array before the facade receives them.
            this.LocationDefinitionFacade.Delete(items.ToArray());
        }
    }
}
